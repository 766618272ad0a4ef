// Stand-in for the Unity engine: Debug, written to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + Text(message));
        /// <summary>
        /// Errors share standard output here, marked only by a text prefix, unlike Unity's console,
        /// which keeps each entry's log type.
        /// </summary>
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + Text(message));
        public static void LogException(Exception exception) => Console.Out.WriteLine("[Exception] " + exception);

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
