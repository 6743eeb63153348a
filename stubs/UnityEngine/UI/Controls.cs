// Stand-in for the Unity engine's UnityEngine.UI controls (Selectable, Button, Toggle, InputField, Dropdown,
// ScrollRect): they hold the state the code sets and reads, and their events invoke the listeners for real (a click
// on an interactable button, a changed toggle, text, choice or scroll position). Not the engine: a plain host that
// lets the game's code run headless.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        /// <summary>
        /// Starts all zero in this stub, while the engine starts from its default colour block
        /// (white normal colour, multiplier 1).
        /// </summary>
        [SerializeField] ColorBlock m_Colors;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

        /// <summary>Interactable, and no CanvasGroup above it says otherwise.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every CanvasGroup above counts in this stub; the engine stops walking up at a group
            // with ignoreParentGroups set.
            foreach (var g in GetComponentsInParent<CanvasGroup>()) if (!g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] Text m_CaptionText;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0) return;
                value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (m_Value == value) return;
                m_Value = value;
                RefreshShownValue();
                m_OnValueChanged.Invoke(value);
            }
        }

        /// <summary>Shows the chosen option's text in the caption.</summary>
        void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = m_Value < m_Options.Count && m_Options[m_Value] != null ? m_Options[m_Value].text ?? "" : "";
        }

        protected virtual void Start() { RefreshShownValue(); }
    }

    /// <summary>Scrolls its content within its viewport: the normalized positions are computed from the two rectangles, as the engine does.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        /// <summary>The content's rectangle in the viewport's space.</summary>
        Bounds ContentBounds
        {
            get
            {
                var corners = new Vector3[4];
                m_Content.GetWorldCorners(corners);
                var view = ViewRect;
                var b = new Bounds(view.InverseTransformPoint(corners[0]), Vector3.zero);
                for (int i = 1; i < 4; i++) b.Encapsulate(view.InverseTransformPoint(corners[i]));
                return b;
            }
        }

        Bounds ViewBounds { get { var r = ViewRect.rect; return new Bounds(r.center, r.size); } }

        float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            Bounds c = ContentBounds, v = ViewBounds;
            if (c.size[axis] <= v.size[axis]) return v.min[axis] > c.min[axis] ? 1f : 0f;
            return (v.min[axis] - c.min[axis]) / (c.size[axis] - v.size[axis]);
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            Bounds c = ContentBounds, v = ViewBounds;
            float hidden = c.size[axis] - v.size[axis];
            float contentMin = v.min[axis] - value * hidden;
            var local = m_Content.localPosition;
            float moved = local[axis] + contentMin - c.min[axis];
            if (Mathf.Abs(local[axis] - moved) <= 0.01f) return;
            local[axis] = moved;
            m_Content.localPosition = local;
            // This stub clears both velocity axes and fires the event at once; the engine clears
            // only the moved axis and raises onValueChanged from its late update.
            velocity = Vector2.zero;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        /// <summary>
        /// Dragging does nothing in this stub; the engine moves the content with the pointer.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
