// Stand-in for the Unity engine: Time, driven by Engine.Frame (a fixed 1/30 s frame).
namespace UnityEngine
{
    public static class Time
    {
        internal static double now, levelLoadTime;

        public static float time => (float)now;
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
        public static float unscaledDeltaTime { get; internal set; } = Engine.FrameTime;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This follows the simulated frame clock here, unlike Unity, where it is real wall-clock
        /// time.
        /// </summary>
        public static float realtimeSinceStartup => (float)now;
        public static float timeSinceLevelLoad => (float)(now - levelLoadTime);

        internal static void Reset()
        {
            now = levelLoadTime = 0;
            frameCount = 0;
            deltaTime = unscaledDeltaTime = Engine.FrameTime;
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime;
            now += deltaTime;
        }
    }
}
