// Stand-in for the Unity engine: renderers, materials, shaders, textures, sprites, meshes and text meshes (inert, storing what is set).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] mats = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                var m = new Material[Math.Max(1, mats.Length)];
                Array.Copy(mats, m, mats.Length);
                m[0] = value;
                mats = m;
            }
        }

        // A copy each time, as in Unity: edits count only once assigned back.
        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // This renderer's own instance of its first material, made on first read.
        public Material material
        {
            get
            {
                Material first = mats.Length > 0 ? mats[0] : null;
                if ((object)first != null && ReferenceEquals(first.owner, this))
                    return first;
                var inst = (object)first != null ? new Material(first) : new Material();
                inst.name = ((object)first != null ? first.name : "Default-Material") + " (Instance)";
                inst.owner = this;
                sharedMaterial = inst;
                return inst;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Renderer owner;

        internal Material()
        {
            // Every new material here starts with _Color white, whatever its shader, while Unity
            // takes the starting values from the shader's property defaults.
            colors["_Color"] = Color.white;
        }

        public Material(Shader shader) : this()
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            if ((object)source == null)
                throw new ArgumentNullException(nameof(source));
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) { colors[name] = value; }

        public Color GetColor(string name)
        {
            Color c;
            return colors.TryGetValue(name, out c) ? c : default(Color);
        }

        /// <summary>
        /// Ignored here, unlike Unity, which turns the keyword on for this material.
        /// </summary>
        public void EnableKeyword(string keyword) { }
    }

    public class Shader : Object
    {
        internal Shader() { }
    }

    public class Texture : Object
    {
        protected Texture() { }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector3[] norms = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];
        private int[] tris = new int[0];

        public Mesh() { }

        // Each getter returns a copy and each setter stores one, as in Unity.
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = Copy(value); } }
        public int[] triangles { get { return (int[])tris.Clone(); } set { tris = Copy(value); } }

        public void Clear()
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            uvs = new Vector2[0];
            tris = new int[0];
        }

        public void MarkDynamic() { }

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
