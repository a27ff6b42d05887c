// Stand-in for UnityEngine.Debug (Unity engine): log lines on the console, one per message with its level.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string level, object message) => Console.WriteLine("[" + level + "] " + message);

        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
