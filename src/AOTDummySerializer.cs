/*
 * On Awake, each listed type has a default value serialized and deserialized through MessagePack,
 * and the type name is logged with the result. This gives every generic instantiation one run at
 * startup. No call is guarded, so an exception for one type ends Awake and skips the types after
 * it.
 */
using MessagePack;
using TMPro;
using UnityEngine;

public class AOTDummySerializer : MonoBehaviour
{
    void Awake()
    {
        ForceSerialization<Vector2Int>(Vector2Int.zero);
        ForceSerialization<Vector3>(Vector3.zero);
        ForceSerialization<Vector2>(Vector2.zero);
        ForceSerialization<bool>(false);
        ForceSerialization<string>(string.Empty);
        ForceSerialization<int>(0);
        ForceSerialization<float>(0);
        ForceSerialization<Manager.FertilizerType>(Manager.FertilizerType.none);
        ForceSerialization<GuyType>(GuyType.Undefined);
        ForceSerialization<SpecialBuildingType>(SpecialBuildingType.None);
        ForceSerialization<AchievementStat>(AchievementStat.itemsSold);
        ForceSerialization<TutorialDetails>(new TutorialDetails());
        // A null Sprite and string.Empty both come back as values that print as nothing after the
        // colon in the log.
        ForceSerialization<Sprite>(null);
        ForceSerialization<TextAlignmentOptions>(TextAlignmentOptions.TopLeft);
        ForceSerialization<BoundsInt>(new BoundsInt());
        ForceSerialization<StripType>(StripType.Horizontal);
    }

    private void ForceSerialization<T>(T value)
    {
        var bytes = MessagePackSerializer.Serialize<T>(value);
        var des = MessagePackSerializer.Deserialize<T>(bytes);
        Debug.Log(typeof(T).Name + " AOT serialization test passed: " + des);
    }
}
