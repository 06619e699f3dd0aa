// Stand-in for the Unity engine: UI (Image, Button, Slider), Events (UnityEvent, UnityAction), EventSystems and RectTransformUtility.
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

        public void Invoke()
        {
            foreach (UnityAction call in Calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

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
    /// The UI is a screen-space overlay: an active, enabled Image whose RectTransform holds the pointer's screen point is
    /// under the pointer (the last one in creation order is on top). Each frame, before Update, mouse button 0 sends
    /// OnPointerDown to the first object up from the hit that handles it, OnPointerUp to that same object, and
    /// OnPointerClick when the button is released over the object that was pressed.
    /// </summary>
    public class EventSystem : Behaviour
    {
        static EventSystem s_Current;
        static GameObject s_Pressed;

        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
            set => s_Current = value;
        }

        /// <summary>-1 (or any negative id) is the mouse; otherwise the touch with that fingerId.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            if (pointerId < 0) return Raycast(Input.mousePosition) != null;
            for (int i = 0; i < Input.touchCount; i++)
                if (Input.GetTouch(i).fingerId == pointerId) return Raycast(Input.GetTouch(i).position) != null;
            return false;
        }

        static GameObject Raycast(Vector2 screenPoint)
        {
            GameObject hit = null;
            foreach (var image in Engine.Live<UI.Image>())
                if (image.enabled && RectTransformUtility.RectangleContainsScreenPoint(image.transform as RectTransform, screenPoint))
                    hit = image.gameObject;
            return hit;
        }

        internal static void ProcessPointer()
        {
            if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButtonUp(0)) return;
            var data = new PointerEventData { position = Input.mousePosition };
            GameObject hit = Raycast(data.position);
            if (Input.GetMouseButtonDown(0))
                s_Pressed = Execute<IPointerDownHandler>(hit, h => h.OnPointerDown(data)) ?? Handler<IPointerClickHandler>(hit);
            if (Input.GetMouseButtonUp(0) && s_Pressed != null)
            {
                GameObject pressed = s_Pressed;
                s_Pressed = null;
                Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                if (Handler<IPointerClickHandler>(hit) == pressed) Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            }
        }

        /// <summary>The first object from go up its parents with an enabled component that handles T.</summary>
        static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Component>())
                    if (c is T && (!(c is Behaviour b) || b.enabled)) return t.gameObject;
            return null;
        }

        static GameObject Execute<T>(GameObject go, Action<T> call)
        {
            GameObject target = Handler<T>(go);
            if (target == null) return null;
            foreach (var c in target.GetComponents<Component>())
            {
                if (!(c is T h)) continue;
                try { call(h); }
                catch (Exception ex) { Engine.LogException($"{c.GetType().Name}.{typeof(T).Name}", ex); }
            }
            return target;
        }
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

    /// <summary>A button calls its onClick listeners when it is clicked.</summary>
    public class Button : Behaviour, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); set => m_OnClick = value; }

        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }

    /// <summary>A horizontal slider whose value runs from 0 to 1; a press sets it from the pointer's x across its rect.</summary>
    public class Slider : Behaviour, IPointerDownHandler
    {
        [SerializeField] float m_Value;

        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }

        public void OnPointerDown(PointerEventData eventData)
        {
            var rt = (RectTransform)transform;
            float left = rt.position.x + rt.rect.xMin * rt.lossyScale.x;
            value = (eventData.position.x - left) / (rt.rect.width * rt.lossyScale.x);
        }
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
