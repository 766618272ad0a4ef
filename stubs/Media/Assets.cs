// Stand-in for the Unity engine: Resources (blank placeholder assets), TextAsset, Gizmos (inert), and the UnityEngine.Rendering/Serialization namespaces.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        // No assets ship here: each path gives one blank object of the asked type, named after the path.
        public static T Load<T>(string path) where T : Object
        {
            Object o;
            if (!loaded.TryGetValue((path, typeof(T)), out o) || o == null)
            {
                o = (Object)Activator.CreateInstance(typeof(T), true);
                o.name = path.Substring(path.LastIndexOf('/') + 1);
                loaded[(path, typeof(T))] = o;
            }
            return (T)o;
        }

        // Each launch loads its assets anew.
        internal static void Reset() => loaded.Clear();
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }

        public TextAsset(string text) { this.text = text ?? ""; }

        public string text { get; }
    }

    public static class Gizmos
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

// These two namespaces only have to exist: src names them in `using` lines and uses nothing in them.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}
