// Stand-in for the Unity engine: UI (Image, Button), Events (UnityEvent, UnityAction), EventSystems and RectTransformUtility.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners only (no persistent Inspector calls); Instantiate does not copy them.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Calls;
        internal List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());

        internal void Add(Delegate d) { if (d != null) Calls.Add(d); }
        public void RemoveAllListeners() => Calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }

    /// <summary>
    /// The current event system, made on first use (on a GameObject "EventSystem"; made again after that is destroyed).
    /// There is no UI raycasting here: the pointer is never over a UI object.
    /// </summary>
    public class EventSystem : Behaviour
    {
        static EventSystem s_Current;

        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
            set => s_Current = value;
        }

        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float alphaHitTestMinimumThreshold { get => m_AlphaHitTestMinimumThreshold; set => m_AlphaHitTestMinimumThreshold = value; }
    }

    /// <summary>A button keeps its onClick listeners; there is no UI pointer routing.</summary>
    public class Button : Behaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); set => m_OnClick = value; }
    }

    /// <summary>A slider whose value runs from 0 to 1.</summary>
    public class Slider : Behaviour
    {
        [SerializeField] float m_Value;

        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// Whether a screen point lies in the rectangle: width x height scaled by lossyScale, placed around the
        /// RectTransform's world position by its pivot (a screen-space overlay canvas: world units are pixels; rotation ignored).
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Vector3 p = rect.position, s = rect.lossyScale;
            Rect r = rect.rect;
            Vector2 pivot = rect.pivot;
            float w = r.width * Math.Abs(s.x), h = r.height * Math.Abs(s.y);
            float xMin = p.x - pivot.x * w, yMin = p.y - pivot.y * h;
            return screenPoint.x >= xMin && screenPoint.x <= xMin + w && screenPoint.y >= yMin && screenPoint.y <= yMin + h;
        }
    }
}
