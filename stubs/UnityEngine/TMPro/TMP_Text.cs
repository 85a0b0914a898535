// Stand-in for TextMesh Pro (TMPro): text components holding their values (no layout or drawing).
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514, MidlineLeft = 4097, Midline = 4098 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Truncate = 3 }

    public partial class TMP_Text : MaskableGraphic
    {
        public string m_text = "";
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public bool richText = true;
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
