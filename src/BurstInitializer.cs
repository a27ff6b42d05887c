using UnityEngine;
using Unity.Burst;

internal static class BurstInitializer
{
    /// <summary>
    /// Runs once after assemblies load, before the first scene; it only reads the Burst options.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void Initialize()
    {
        // Dummy variable assignment just to prevent the compiler from stripping the class out
        var options = BurstCompiler.Options;
    }
}
