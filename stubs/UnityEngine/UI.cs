// Stand-in for the Unity engine: UI (Image, Button), Events (UnityEvent, UnityAction), EventSystems and RectTransformUtility.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners only (no persistent Inspector calls); Instantiate does not copy them.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Calls;
        internal List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());

        internal void Add(Delegate d) { if (d != null) Calls.Add(d); }
        internal void Remove(Delegate d) { int i = Calls.LastIndexOf(d); if (i >= 0) Calls.RemoveAt(i); }
        public void RemoveAllListeners() => Calls.Clear();
        // A copy, so a listener may add or remove listeners while the event runs.
        internal Delegate[] Snapshot() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Use() { m_Used = true; }
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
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

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] float m_AlphaHitTestMinimumThreshold;
        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public float alphaHitTestMinimumThreshold { get => m_AlphaHitTestMinimumThreshold; set => m_AlphaHitTestMinimumThreshold = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    /// <summary>A button is clicked by invoking onClick (the harness does it; there is no UI pointer routing).</summary>
    public class Button : Behaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        [SerializeField] bool m_Interactable = true;

        public ButtonClickedEvent onClick { get => m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); set => m_OnClick = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    /// <summary>A value between minValue and maxValue; setting it (when it changes) raises onValueChanged.</summary>
    public class Slider : Behaviour
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers, m_Interactable = true;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, false); } }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public float value { get => m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => m_MaxValue == m_MinValue ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public SliderEvent onValueChanged { get => m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent()); set => m_OnValueChanged = value; }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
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
