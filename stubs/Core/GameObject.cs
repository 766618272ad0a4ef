// Stand-in for the Unity engine: GameObject (activation, components, tag, layer, scene membership).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal string sceneName;       // meaningful on root objects: the scene they belong to
        internal bool constructing;      // a clone being built: no callbacks yet
        internal bool pendingLoad;       // created during a scene load: Awake/OnEnable deferred to Engine.EndLoad

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform), false) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, Type transformType, bool constructing)
        {
            objectName = name;
            this.constructing = constructing;
            Engine.Register(this);
            components.Add(Engine.CreateComponent(transformType, this));
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, whereas Unity rejects a value outside 0 to 31 with
        /// an error.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>The scene this object belongs to (that of its root).</summary>
        internal string SceneName => transform.root.gameObject.sceneName;

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentT)
                    if (!t.gameObject.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Engine.RefreshTree(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                Transform old = transform;
                if (old.GetType() == componentType || !old.GetType().IsAssignableFrom(componentType)) return old;
                var t = (Transform)Engine.CreateComponent(componentType, this);
                t.TakeOver(old);
                components[0] = t;
                old.destroyed = true;
                return t;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (Type rt in req.types)
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            Component c = AddComponentRaw(componentType);
            Engine.RefreshComponent(c);
            return c;
        }

        internal Component AddComponentRaw(Type componentType)
        {
            Component c = Engine.CreateComponent(componentType, this);
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        // Unity's rule: the object itself is always searched, active or not; inactive children only with includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (GetComponent(typeof(T)) is T self) return self;
            var r = new List<T>();
            Collect(this, includeInactive, r, true);
            return r.Count > 0 ? r[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            Collect(this, includeInactive, r, false);
            return r.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(this, includeInactive, results, false);
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> into, bool first)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (c is T t)
                {
                    into.Add(t);
                    if (first) return;
                }
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, into, first);
                if (first && into.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.components)
                    if (c is T found) return found;
            }
            return default;
        }
    }
}
