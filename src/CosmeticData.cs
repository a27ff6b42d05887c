using UnityEngine;

/// <summary>
/// A wearable cosmetic (loaded from Resources/Cosmetics). idNum is the saved and compared id
/// within its cosmeticType.
/// </summary>
[CreateAssetMenu]
public class CosmeticData : ScriptableObject
{
    public string cosmeticName;
    public Manager.CosmeticType cosmeticType;
    public int idNum;
    public Sprite mainSprite;
    public Item linkedItem;
}
