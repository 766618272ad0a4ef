// Stand-in for the Unity engine: RectTransform (anchors, pivot and size over the Transform) and RectTransformUtility.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // localPosition stays the truth, as in Unity; anchoredPosition is read from it against the parent's rect, and
    // when a rect changes every RectTransform below keeps its anchoredPosition (Unity's driven layout).
    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { Change(() => m_AnchorMin = value); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Change(() => m_AnchorMax = value); } }
        public Vector2 pivot { get { return m_Pivot; } set { Change(() => m_Pivot = value); } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { Change(() => m_SizeDelta = value); } }

        public Vector2 anchoredPosition
        {
            get
            {
                var l = localPosition;
                return new Vector2(l.x, l.y) - AnchorPoint();
            }
            set
            {
                var p = AnchorPoint() + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Mul(m_SizeDelta, m_Pivot); }
            set
            {
                var ap = anchoredPosition;
                var o = value - (ap - Mul(m_SizeDelta, m_Pivot));
                sizeDelta = m_SizeDelta - o;
                anchoredPosition = ap + Mul(o, new Vector2(1f - m_Pivot.x, 1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Mul(m_SizeDelta, new Vector2(1f - m_Pivot.x, 1f - m_Pivot.y)); }
            set
            {
                var ap = anchoredPosition;
                var o = value - (ap + Mul(m_SizeDelta, new Vector2(1f - m_Pivot.x, 1f - m_Pivot.y)));
                sizeDelta = m_SizeDelta + o;
                anchoredPosition = ap + Mul(o, m_Pivot);
            }
        }

        // In its own space, around the pivot. A parent that is not a RectTransform counts as an empty rect.
        public Rect rect
        {
            get
            {
                var size = Mul(ParentRect().size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null array or one with fewer than four elements throws here, unlike Unity, which
            // logs an error and returns without writing any corner.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        Rect ParentRect()
        {
            var p = parent as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        Vector2 AnchorPoint()
        {
            var pr = ParentRect();
            var a = m_AnchorMin + Mul(m_AnchorMax - m_AnchorMin, m_Pivot);
            return pr.min + Mul(pr.size, a);
        }

        void Change(Action set)
        {
            var keep = new List<KeyValuePair<RectTransform, Vector2>>();
            Collect(this, keep);
            set();
            foreach (var k in keep)
                k.Key.anchoredPosition = k.Value;
        }

        static void Collect(RectTransform t, List<KeyValuePair<RectTransform, Vector2>> keep)
        {
            keep.Add(new KeyValuePair<RectTransform, Vector2>(t, t.anchoredPosition));
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i) as RectTransform;
                if (c != null) Collect(c, keep);
            }
        }

        static Vector2 Mul(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
    }

    public static class RectTransformUtility
    {
        // Where the screen point's ray meets the rect's plane, in the rect's local space; a null camera is an
        // overlay canvas, whose world space is screen pixels.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(0f, 0f);
            Ray ray = cam != null ? cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f))
                                  : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), new Vector3(0f, 0f, 1f));
            var n = rect.forward;
            float den = Vector3.Dot(ray.direction, n);
            if (Mathf.Abs(den) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, n) / den;
            if (t < 0f) return false;
            var l = rect.InverseTransformPoint(ray.origin + ray.direction * t);
            localPoint = new Vector2(l.x, l.y);
            return true;
        }
    }
}
