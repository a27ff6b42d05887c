using MessagePack;
using MessagePack.Resolvers;
using MessagePack.Unity;
using UnityEngine;

public class MessagePackInitializer : MonoBehaviour {
    public static MessagePackSerializerOptions serializerOptions;

    /// <summary>
    /// Runs before the first scene loads, so save data can be serialized from the first Awake.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Initialize() {

        // Combine our generated resolver with the Unity resolver



        var resolver = CompositeResolver.Create(
            GeneratedMessagePackResolver.Instance,
            UnityResolver.Instance,
            StandardResolver.Instance
        );


        // Set this as the global default for the application
        var options = MessagePackSerializerOptions.Standard.WithResolver(resolver);
        MessagePackSerializer.DefaultOptions = options;
        // The same options are kept here for callers that pass them explicitly rather than relying
        // on the global default.
        serializerOptions = options;


    }
}
