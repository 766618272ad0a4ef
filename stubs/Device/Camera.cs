// Stand-in for the Unity engine: Camera with real projection (perspective, left-handed, looking along local +z, screen origin bottom-left).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        const float Near = 0.3f;

        float m_FieldOfView = 60f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        int m_CullingMask = -1;

        public Camera() { all.Add(this); }

        // The first active and enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                foreach (var c in all)
                    if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        // The active and enabled cameras, in the order they were made.
        public static Camera[] allCameras
        {
            get
            {
                all.RemoveAll(c => c == null);
                return all.FindAll(c => c.isActiveAndEnabled).ToArray();
            }
        }

        // The layers it draws, a bit each; every layer by default.
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

        // The viewport, normalised; kept as set, clamped to the screen where pixels are taken.
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        internal Rect pixelRect
        {
            get
            {
                float x0 = Mathf.Clamp01(m_Rect.xMin), x1 = Mathf.Clamp01(m_Rect.xMax);
                float y0 = Mathf.Clamp01(m_Rect.yMin), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // The pixel rect's width over height.
        public float aspect
        {
            get
            {
                var p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var l = Quaternion.Inverse(t.rotation) * (position - t.position);
            float h = l.z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + l.x / (2f * h * aspect), 0.5f + l.y / (2f * h), l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        // z is the distance in front of the camera.
        Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = v.z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            var l = new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
            var t = transform;
            return t.position + t.rotation * l;
        }

        Vector3 ScreenToViewport(Vector3 s)
        {
            var p = pixelRect;
            return new Vector3((s.x - p.x) / p.width, (s.y - p.y) / p.height, s.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewport(position));
        }

        // From the near plane, away from the camera.
        public Ray ViewportPointToRay(Vector3 pos)
        {
            var origin = ViewportToWorldPoint(new Vector3(pos.x, pos.y, Near));
            return new Ray(origin, origin - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return ViewportPointToRay(ScreenToViewport(pos));
        }
    }
}
