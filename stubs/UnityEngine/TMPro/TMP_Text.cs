// Stand-in for TextMesh Pro (TMPro): text components holding their values (no layout or drawing).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public partial class TMP_FontAsset : ScriptableObject { public Material material; }

    public partial class TMP_Text : MaskableGraphic
    {
        public string m_text = "";
        public TMP_FontAsset m_fontAsset;
        public float m_fontSize = 36f, m_fontSizeMin = 18f, m_fontSizeMax = 72f;
        public bool m_enableAutoSizing;
        public TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        public TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes m_overflowMode;
        public bool m_isRichText = true;
        public FontStyles m_fontStyle;
        public float m_lineSpacing, m_characterSpacing;
        public Vector4 m_margin;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public bool enableWordWrapping { get => m_TextWrappingMode != TextWrappingModes.NoWrap; set => m_TextWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        public void SetText(string value) => text = value;
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
        public float preferredWidth => m_text.Length * m_fontSize * 0.5f;
        public float preferredHeight => m_fontSize * 1.2f * (1 + m_text.Split('\n').Length - 1);
    }

    public partial class TextMeshProUGUI : TMP_Text { }
    public partial class TextMeshPro : TMP_Text { }

    public partial class TMP_InputField : Selectable
    {
        public partial class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        public partial class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }
        public string m_Text = "";
        public TMP_Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public string text { get => m_Text; set { value ??= ""; if (m_Text == value) return; m_Text = value; if (textComponent != null) textComponent.text = value; onValueChanged.Invoke(value); } }
    }
}
