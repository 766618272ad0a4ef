// Stand-in for the Unity engine: Input (touches and keys), fed only by the device commands (Device).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Touch[] current = new Touch[0];
        static readonly List<Touch> queued = new List<Touch>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), previousKeys = new HashSet<KeyCode>(), queuedKeys = new HashSet<KeyCode>();

        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !previousKeys.Contains(key); }

        // Device: the next frame's touches, one call a finger, and the keys held during it.
        internal static void QueueTouch(Vector2 position, TouchPhase phase) { queued.Add(new Touch { position = position, phase = phase }); }
        internal static void QueueKey(KeyCode key) { queuedKeys.Add(key); }

        // The frame loop: what was queued becomes this frame's state; nothing queued is no touch and no key.
        internal static void BeginFrame()
        {
            current = queued.ToArray();
            queued.Clear();
            previousKeys.Clear();
            previousKeys.UnionWith(keys);
            keys.Clear();
            keys.UnionWith(queuedKeys);
            queuedKeys.Clear();

            // Before any Start/Update: root canvases follow their cameras and the screen.
            Canvas.PlaceAll();
        }

        internal static void Reset()
        {
            current = new Touch[0];
            queued.Clear();
            keys.Clear();
            previousKeys.Clear();
            queuedKeys.Clear();
        }
    }
}
