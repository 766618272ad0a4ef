// Stand-in for the Unity engine: Object (fake null, Destroy, Instantiate cloning a whole tree, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int instanceId = ++lastId;
        internal bool destroyed;
        internal string objectName = "";

        public string name
        {
            get => this is Component c ? c.gameObject.name : objectName;
            set
            {
                if (this is Component c) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public int GetInstanceID() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null, bn = (object)b == null;
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object exists) => !(exists == null);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroyed at the end of the frame (or t seconds later): the object stays usable until then.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // This stub marks the root of the object's hierarchy as persistent, so a child object
            // or a component on a child keeps its whole tree alive. Unity instead acts only on
            // root objects (or components on them), and for any other object it logs a warning and
            // does nothing.
            go.transform.root.gameObject.sceneName = Engine.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            var r = new T[found.Length];
            Array.Copy(found, r, found.Length);
            return r;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Only objects active in the hierarchy, as Unity.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (GameObject go in Engine.GameObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) r.Add(c);
            }
            return r.ToArray();
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Clone(original, parent, instantiateInWorldSpace);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);

        static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // An object outside any GameObject, such as a ScriptableObject, is copied field by
                // field with MemberwiseClone, so reference-type fields like lists stay shared with
                // the original. Unity copies such an object through serialization, so its clone
                // gets its own lists and arrays.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = ++lastId;
                copy.objectName = original.objectName + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var made = new List<GameObject>();
            GameObject root = CloneTree(src, map, made);
            // A Transform subclass (RectTransform) has engine fields of its own: copied like the other components.
            foreach (var kv in map)
                if (kv.Key is Component from && from.GetType() != typeof(Transform)) CopyFields(from, kv.Value, map);
            root.name = src.name + "(Clone)";

            Transform t = root.transform, st = src.transform;
            if (parent == null || worldStays)
            {
                t.localPosition = st.position;
                t.localRotation = st.rotation;
                if (parent != null)
                {
                    t.localScale = st.lossyScale;
                    t.SetParentRaw(parent, true);
                }
            }
            else t.SetParentRaw(parent);

            foreach (GameObject g in made) g.constructing = false;
            Engine.RefreshTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> made)
        {
            var go = new GameObject(src.name, src.transform.GetType(), true);
            made.Add(go);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfField = src.activeSelfField;
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            foreach (Component c in src.components)
                if (!(c is Transform)) map[c] = go.AddComponentRaw(c.GetType());
            foreach (Transform child in st.children)
                CloneTree(child.gameObject, map, made).transform.SetParentRaw(t);
            return go;
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        // Copies what Unity serializes (engine types: all their own fields but [NonSerialized]), pointing references into the clone.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
                if (t == typeof(Behaviour))
                {
                    ((Behaviour)to).enabledField = ((Behaviour)from).enabledField;
                    continue;
                }
                bool engine = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!engine && !IsSerialized(f))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        static bool IsSerializableType(Type t, int nesting)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return nesting == 0 && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializableType(e, 1);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            if (t.IsValueType && t.Assembly == engineAssembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
                && !(t.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the clone. Unity's serializer has no null for custom
            // serializable classes, lists or arrays, so there the clone gets an empty instance
            // instead.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object c) ? c : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) n.Add(CopyValue(item, map, depth));
                return n;
            }
            bool engineStruct = t.IsValueType && t.Assembly == engineAssembly;
            if (depth >= 10 || !(engineStruct || IsSerializableType(t, 1))) return v;
            object copy = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
            if (engineStruct)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            }
            else CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
