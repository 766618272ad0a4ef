// Stand-in for the Unity engine: Transform (hierarchy, local and world position, rotation and scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        protected Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        /// <summary>
        /// World scale here is the component-wise product of each ancestor's local scale, ignoring
        /// rotation. Unity derives lossyScale from the world rotation and scale matrix, so the two
        /// differ under a rotated parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(lp, lr, ls);
                return parentT == null ? m : parentT.localToWorldMatrix * m;
            }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 v = lr * Vector3.Scale(position, ls) + lp;
            return parentT == null ? v : parentT.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 v = parentT == null ? position : parentT.InverseTransformPoint(position);
            v = Quaternion.Inverse(lr) * (v - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        // ---- hierarchy ----

        public Transform parent => parentT;

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentT != null) t = t.parentT;
                return t;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (SetParentRaw(p, worldPositionStays)) Engine.RefreshTree(gameObject);
        }

        /// <summary>Moves this transform under p (at the end) without activation callbacks; false if nothing changed.</summary>
        internal bool SetParentRaw(Transform p, bool worldPositionStays = false)
        {
            if (p == parentT) return false;
            for (Transform t = p; t != null; t = t.parentT)
                if (t == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself.");
                    return false;
                }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            string scene = gameObject.SceneName;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (p == null) gameObject.sceneName = scene;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 s = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(Div(ws.x, s.x), Div(ws.y, s.y), Div(ws.z, s.z));
            }
            return true;
        }

        // Roots are not ordered: their sibling index is 0.
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // On a root this stub does nothing, unlike Unity, which reorders root objects within
            // their scene.
            if (parentT == null) return;
            List<Transform> list = parentT.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>A Transform subclass (RectTransform) replacing the plain one takes its place in the hierarchy.</summary>
        internal void TakeOver(Transform old)
        {
            lp = old.lp; lr = old.lr; ls = old.ls;
            parentT = old.parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentT = this;
            old.children.Clear();
            old.parentT = null;
        }
    }
}
