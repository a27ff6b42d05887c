// Stand-in for Unity.Burst (Unity package): the compile attribute and options; code runs as plain C#.
using System;

namespace Unity.Burst
{
    public enum FloatMode
    {
        Fast = 3
    }

    public enum FloatPrecision
    {
        Low = 3
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public class BurstCompileAttribute : Attribute
    {
        public FloatMode FloatMode { get; set; }
        public FloatPrecision FloatPrecision { get; set; }
    }

    public sealed class BurstCompilerOptions
    {
        /// <summary>
        /// Holds no settings, unlike Burst's options, which carry flags such as
        /// EnableBurstCompilation.
        /// </summary>
        internal BurstCompilerOptions() { }
    }

    public static class BurstCompiler
    {
        public static readonly BurstCompilerOptions Options = new BurstCompilerOptions();
    }
}

namespace Unity.Burst.Intrinsics { internal static class NamespaceAnchor { } }
