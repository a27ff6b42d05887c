// Stand-in for UnityEngine.Time (Unity engine): a fixed step a frame, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        internal const float frameStep = 0.02f;
        internal static double timeD, fixedTimeD;
        internal static bool inFixedUpdate;
        // Float delays are compared with a small tolerance, so a 0.1 s wait is five 0.02 s frames.
        internal static bool Reached(double t) => timeD + 1e-5 >= t;

        public static float deltaTime => inFixedUpdate ? fixedDeltaTime : frameStep * timeScale;
        public static float fixedDeltaTime => 0.02f;
        public static float time => (float)(inFixedUpdate ? fixedTimeD : timeD);
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }
}
