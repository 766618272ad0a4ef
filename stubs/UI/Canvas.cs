// Stand-in for the Unity engine: Canvas (root canvases sized and placed as Unity does), CanvasGroup, CanvasScaler.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        static readonly List<Canvas> all = new List<Canvas>();

        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        Camera m_Camera;
        float m_PlaneDistance = 100f;

        public Canvas() { all.Add(this); }

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; Place(); } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; Place(); } }

        // Every root canvas, once a frame (the camera or the scaler may have changed).
        internal static void PlaceAll()
        {
            all.RemoveAll(c => c == null);
            foreach (var c in all.ToArray())
                c.Place();
        }

        // A root screen-space canvas is the screen (or its camera's view) over the scale factor, centred on its pivot:
        // overlay in screen pixels, camera-space at planeDistance in front of the camera, filling its view.
        internal void Place()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            if (rt.parent != null && rt.parent.GetComponentInParent<Canvas>() != null) return;
            var cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            Rect px = cam != null ? cam.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
            if (px.width <= 0f || px.height <= 0f) return;
            var scaler = GetComponent<CanvasScaler>();
            float s = scaler != null ? scaler.ScaleFor(px.width, px.height) : 1f;
            var size = new Vector2(px.width / s, px.height / s);
            if (rt.sizeDelta != size) rt.sizeDelta = size;
            if (rt.pivot != new Vector2(0.5f, 0.5f)) rt.pivot = new Vector2(0.5f, 0.5f);
            if (cam == null)
            {
                rt.position = new Vector3(px.x + px.width / 2f, px.y + px.height / 2f, 0f);
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(s, s, s);
            }
            else
            {
                var ct = cam.transform;
                rt.rotation = ct.rotation;
                rt.position = ct.position + ct.forward * m_PlaneDistance;
                float k = 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / size.y;
                rt.localScale = new Vector3(k, k, k);
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }
}

namespace UnityEngine.UI
{
    // Scales with the screen size, as the project's scaler does: 2^lerp(log2 of width ratio, log2 of height ratio).
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] float m_MatchWidthOrHeight;

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; Replace(); } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; Replace(); } }

        internal float ScaleFor(float width, float height)
        {
            float lw = Mathf.Log(width / m_ReferenceResolution.x, 2f);
            float lh = Mathf.Log(height / m_ReferenceResolution.y, 2f);
            return Mathf.Pow(2f, Mathf.Lerp(lw, lh, m_MatchWidthOrHeight));
        }

        void Replace()
        {
            var c = GetComponent<Canvas>();
            if (c != null) c.Place();
        }
    }
}
