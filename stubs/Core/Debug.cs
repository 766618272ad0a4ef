// Stand-in for the Unity engine: Debug, written to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("[Exception] " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void Assert(bool condition)
        {
            if (!condition) LogError("Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) LogError(message);
        }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
