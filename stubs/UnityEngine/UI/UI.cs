// Stand-in for the Unity engine's UI (UnityEngine.UI): graphics, buttons, toggles, scroll rect, shadow, raycaster.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        [NonSerialized] CanvasRenderer renderer;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer
        {
            get { return renderer ?? (renderer = new CanvasRenderer(this)); }
        }
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
        public bool fillClockwise = true;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Shadow : Behaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class GraphicRaycaster : Behaviour { }

    public class Selectable : Behaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool IsInteractable()
        {
            return m_Interactable && enabled && gameObject.activeInHierarchy;
        }

        /// <summary>What a tap on it does.</summary>
        internal virtual void Press() { }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override void Press()
        {
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn = true;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        internal override void Press()
        {
            isOn = !isOn;
        }
    }

    public class ScrollRect : Behaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        [SerializeField] float m_VerticalNormalizedPosition = 1f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public float verticalNormalizedPosition
        {
            // Returns the last value set, where Unity's getter works it out from where the content
            // sits, so moving content directly leaves this value unchanged.
            get { return m_VerticalNormalizedPosition; }
            set
            {
                // As Unity's, the content moves so that 0 shows its bottom and 1 its top.
                if (content != null)
                {
                    float free = content.sizeDelta.y - ((RectTransform)transform).sizeDelta.y;
                    content.anchoredPosition = new Vector2(content.anchoredPosition.x, free * (0.5f - value));
                }
                if (m_VerticalNormalizedPosition != value)
                {
                    m_VerticalNormalizedPosition = value;
                    onValueChanged.Invoke(new Vector2(0, value));
                }
            }
        }
    }
}
