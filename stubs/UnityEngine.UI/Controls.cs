// Stand-in for the Unity engine: the UI controls (Selectable, Button, Slider, InputField, ScrollRect), driven by the pointer events sent to them.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        /// <summary>
        /// Returns the flag alone; Unity's IsInteractable is also false while an enclosing
        /// CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }

        // The pressed look is all the engine changes here, and nothing is drawn.
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    /// <summary>A click (an OnPointerClick sent to it) invokes onClick while it is active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>
        /// eventData is ignored, so any click counts; Unity's Button only responds to the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    /// <summary>Keeps value within [minValue, maxValue], as the engine's slider does.</summary>
    public class Slider : Selectable
    {
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] float m_MinValue = 0f, m_MaxValue = 1f, m_Value;

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get { return m_Value; } set { Set(value); } }

        /// <summary>
        /// Only clamps; Unity's slider also rounds for wholeNumbers, moves the handle and invokes
        /// onValueChanged.
        /// </summary>
        void Set(float input) { m_Value = Mathf.Clamp(input, m_MinValue, m_MaxValue); }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    /// <summary>
    /// Dragging moves the content with the pointer along the enabled axes. The normalized positions are read from and
    /// written to the content's place in its parent (the viewport), 0 at the left/bottom end and 1 at the right/top end.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform m_Content;
        /// <summary>
        /// inertia is only stored; Unity keeps the content moving after a drag ends.
        /// </summary>
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        Vector2 m_PointerStartPosition, m_ContentStartPosition;
        bool m_Dragging;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive() || m_Content == null) return;
            m_PointerStartPosition = eventData.position;
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive() || m_Content == null) return;
            // The pointer's screen offset moves anchoredPosition directly; Unity first converts it
            // to the viewport's local space and then applies elastic or clamped limits.
            var position = m_ContentStartPosition + (eventData.position - m_PointerStartPosition);
            var current = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = current.x;
            if (!m_Vertical) position.y = current.y;
            m_Content.anchoredPosition = position;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        Rect ViewRect { get { return ((m_Content != null ? m_Content.parent as RectTransform : null) ?? (RectTransform)transform).rect; } }

        // The content's rectangle in the viewport's space.
        Rect ContentRect
        {
            get
            {
                var r = m_Content.rect;
                var s = m_Content.localScale;
                var p = m_Content.localPosition;
                return new Rect(p.x + r.x * s.x, p.y + r.y * s.y, r.width * s.x, r.height * s.y);
            }
        }

        float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            var view = ViewRect; var content = ContentRect;
            float hidden = content.size[axis] - view.size[axis];
            if (hidden <= 0f) return view.min[axis] > content.min[axis] ? 1f : 0f;
            return (view.min[axis] - content.min[axis]) / hidden;
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var view = ViewRect; var content = ContentRect;
            float hidden = content.size[axis] - view.size[axis];
            float offset = view.min[axis] - value * hidden - content.min[axis];
            var p = m_Content.localPosition;
            p[axis] += offset;
            m_Content.localPosition = p;
        }
    }
}
