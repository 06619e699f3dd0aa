// Stand-in for the Unity engine: Camera (orthographic view; world, viewport and screen conversions; rotation ignored).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [NonSerialized] internal static readonly List<Camera> s_All = new List<Camera>();
        float m_Aspect = -1f;

        public Camera() { s_All.Add(this); }

        /// <summary>The first enabled camera, on an active GameObject tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in s_All)
                    if (!c.m_Destroyed && c.m_IsEnabled && c.m_GameObject != null && c.m_GameObject.tag == "MainCamera"
                        && c.m_GameObject.activeInHierarchy) return c;
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        /// <summary>Screen.width / Screen.height unless set.</summary>
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; set => m_Aspect = value; }

        float HalfHeight => orthographicSize;
        float HalfWidth => orthographicSize * aspect;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x + HalfWidth) / (2f * HalfWidth), (p.y - c.y + HalfHeight) / (2f * HalfHeight), p.z - c.z);
        }

        /// <summary>The z of the result is the camera's z plus v.z.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (v.x - 0.5f) * 2f * HalfWidth, c.y + (v.y - 0.5f) * 2f * HalfHeight, c.z + v.z);
        }

        /// <summary>
        /// Screen conversions always span the whole screen, while Unity's use the camera's pixel
        /// rect; the two agree only when the camera's viewport rect covers the full screen.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
    }
}
