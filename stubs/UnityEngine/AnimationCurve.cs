// Stand-in for UnityEngine.AnimationCurve (Unity engine): keys with flat tangents (as EaseInOut makes them), clamped at both ends.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private readonly float[] times;
        private readonly float[] values;

        private AnimationCurve(float[] times, float[] values) { this.times = times; this.values = values; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new[] { timeStart }, new[] { valueStart });
            return new AnimationCurve(new[] { timeStart, timeEnd }, new[] { valueStart, valueEnd });
        }

        // Hermite segments with zero tangents: between two keys the value follows 3u^2 - 2u^3.
        public float Evaluate(float time)
        {
            if (times.Length == 0) return 0f;
            if (time <= times[0]) return values[0];
            int last = times.Length - 1;
            if (time >= times[last]) return values[last];
            int i = 0;
            while (time > times[i + 1]) i++;
            float u = (time - times[i]) / (times[i + 1] - times[i]);
            return values[i] + (values[i + 1] - values[i]) * (u * u * (3f - 2f * u));
        }
    }
}
