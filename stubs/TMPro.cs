// Stand-in for TextMeshPro (TMPro): text components that hold their text and style; fonts are
// plain assets. Nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal, Bold, Italic }

    public enum TextAlignmentOptions { TopLeft, Left, Center }

    public sealed class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset;
    }

    public class TMP_Text : Graphic
    {
        public string text;
        public float fontSize, characterSpacing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TMP_FontAsset font;
    }

    public sealed class TextMeshProUGUI : TMP_Text { }

    public sealed class TextMeshPro : TMP_Text { }
}
