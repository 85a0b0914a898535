// Stand-in for the Unity engine's uGUI (UnityEngine.UI) and Canvas: components holding their
// values; Toggle/Dropdown/InputField/Button invoke their events when changed or clicked. Nothing
// is drawn. Host-facing: Button.Press(), InputField.EndEdit() (as a user would).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public float scaleFactor = 1f;
        public int sortingOrder;
        public bool overrideSorting;
        public Camera worldCamera;
        public bool isRootCanvas
        {
            get { for (Transform t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return false; return true; }
        }
        public Canvas rootCanvas
        {
            get { Canvas root = this; for (Transform t = transform.parent; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null) root = c; } return root; }
        }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    public static partial class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3[] c = new Vector3[4];
            rect.GetWorldCorners(c);
            return screenPoint.x >= c[0].x && screenPoint.x <= c[2].x && screenPoint.y >= c[0].y && screenPoint.y <= c[2].y;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic : UIBehaviour
    {
        public Color m_Color = Color.white;
        public Material m_Material;
        public bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public void SetAllDirty() { }
        public void SetVerticesDirty() { }
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => m_Color.a = alpha;
    }

    public partial class MaskableGraphic : Graphic { public bool maskable = true; }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite m_Sprite;
        public Type m_Type;
        public bool preserveAspect;
        public float fillAmount = 1f;
        public FillMethod fillMethod = FillMethod.Radial360;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public void SetNativeSize() { if (m_Sprite != null && rectTransform != null) rectTransform.sizeDelta = m_Sprite.rect.size; }
    }

    public partial class RawImage : MaskableGraphic { public Texture texture; public Rect uvRect = new Rect(0, 0, 1, 1); }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public partial class Text : MaskableGraphic
    {
        public string m_Text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool supportRichText = true, resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public float lineSpacing = 1f;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public float preferredWidth => m_Text.Length * fontSize * 0.5f;
        public float preferredHeight => fontSize * 1.2f;
    }

    public partial struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1, fadeDuration = 0.1f };
    }

    public partial class Selectable : UIBehaviour
    {
        public bool m_Interactable = true;
        public Graphic m_TargetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public bool IsInteractable() => m_Interactable && isActiveAndEnabled;
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        // Host-facing: a click, as the user's.
        public void Press() { if (IsInteractable()) m_OnClick.Invoke(); }
        public void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        public partial class ToggleEvent : UnityEvent<bool> { }
        public bool m_IsOn;
        public Graphic graphic;
        public ToggleGroup group;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
    }

    public partial class ToggleGroup : UIBehaviour { public bool allowSwitchOff; }

    public partial class Dropdown : Selectable
    {
        public partial class OptionData
        {
            public string m_Text; public Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }
        public partial class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> m_Options = new List<OptionData>();
        public int m_Value;
        public Text captionText, itemText;
        public RectTransform template;
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public int value
        {
            get => m_Value;
            set { int v = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1)); if (v == m_Value) return; m_Value = v; RefreshShownValue(); onValueChanged.Invoke(v); }
        }
        public void SetValueWithoutNotify(int v) { m_Value = v; RefreshShownValue(); }
        public void AddOptions(List<string> names) { foreach (string n in names) m_Options.Add(new OptionData(n)); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        public void RefreshShownValue() { if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : ""; }
    }

    public partial class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public partial class OnChangeEvent : UnityEvent<string> { }
        public partial class SubmitEvent : UnityEvent<string> { }
        public string m_Text = "";
        public Text m_TextComponent;
        public Graphic placeholder;
        public ContentType contentType;
        public LineType lineType;
        public int characterLimit;
        public bool readOnly;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; if (value != null) value.text = m_Text; } }
        public string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; if (m_TextComponent != null) m_TextComponent.text = value; onValueChanged.Invoke(value); }
        }
        public void SetTextWithoutNotify(string v) { m_Text = v ?? ""; if (m_TextComponent != null) m_TextComponent.text = m_Text; }
        public bool isFocused;
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { if (isFocused) { isFocused = false; onEndEdit.Invoke(m_Text); } }
        // Host-facing: the user typed text and left the field.
        public void EndEdit(string typed) { text = typed; onEndEdit.Invoke(m_Text); }
    }

    public partial class Slider : Selectable
    {
        public partial class SliderEvent : UnityEvent<float> { }
        public float minValue, maxValue = 1f, m_Value;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => m_Value;
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (wholeNumbers) v = Mathf.Round(v); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
    }

    public partial class Scrollbar : Selectable { public float value, size = 0.2f; }

    public partial class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f, elasticity = 0.1f, decelerationRate = 0.135f;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public Vector2 normalizedPosition;
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition.y = value; }
        public float horizontalNormalizedPosition { get => normalizedPosition.x; set => normalizedPosition.x = value; }
    }

    public partial class Mask : UIBehaviour { public bool showMaskGraphic = true; }
    public partial class RectMask2D : UIBehaviour { public Vector4 padding; }

    public partial class LayoutElement : UIBehaviour
    {
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
        public bool ignoreLayout;
    }
    public partial class LayoutGroup : UIBehaviour { public RectOffset padding = new RectOffset(); public TextAnchor childAlignment; }
    public partial class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing; public bool childControlWidth = true, childControlHeight = true, childForceExpandWidth = true, childForceExpandHeight = true; }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float scaleFactor = 1f, matchWidthOrHeight;
    }
    public partial class GraphicRaycaster : UIBehaviour { }
    public partial class Outline : UIBehaviour { public Color effectColor = Color.black; public Vector2 effectDistance = new Vector2(1, -1); }
    public static partial class LayoutRebuilder { public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { } public static void MarkLayoutForRebuild(RectTransform rect) { } }
}

namespace UnityEngine
{
    public partial class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}
