// Stand-in for the Unity engine's uGUI (UnityEngine.UI) and Canvas: components holding their
// values; Toggle, Dropdown and InputField invoke their events when their value changes, Button
// when its onClick is invoked (as a click would). Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public partial class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
        public Canvas rootCanvas
        {
            get { Canvas root = this; for (Transform t = transform.parent; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null) root = c; } return root; }
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic : UIBehaviour
    {
        public Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public partial class MaskableGraphic : Graphic { }
    public partial class Image : MaskableGraphic { public Sprite sprite; }

    public partial class Text : MaskableGraphic
    {
        public string m_Text = "";
        public Font font;
        public FontStyle fontStyle;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public partial class Selectable : UIBehaviour { public bool interactable = true; }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public partial class Toggle : Selectable
    {
        public partial class ToggleEvent : UnityEvent<bool> { }
        public bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
    }

    public partial class Dropdown : Selectable
    {
        public partial class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public partial class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();
        public int value
        {
            get => m_Value;
            set { int v = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1)); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
    }

    public partial class InputField : Selectable
    {
        public partial class SubmitEvent : UnityEvent<string> { }
        public string m_Text = "";
        public Text m_TextComponent;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; if (value != null) value.text = m_Text; } }
        /// <summary>
        /// Setting text here raises no event. Unity's InputField invokes onValueChanged when its
        /// text changes, and invokes onEndEdit only when editing ends.
        /// </summary>
        public string text { get => m_Text; set { m_Text = value ?? ""; if (m_TextComponent != null) m_TextComponent.text = m_Text; } }
    }

    public partial class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
    }

    public partial class RectMask2D : UIBehaviour { }
}
