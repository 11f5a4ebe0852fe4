/*
 * Keeps one bottom-left ability box on screen only while callers keep calling Show every frame.
 * The first Show builds an overlay canvas at order 5000 holding the box, four texts and a filled
 * bar. Each Show writes the given values and sets a flag. Update hides the box on any frame in
 * which that flag was not set, then clears it, so a caller must call Show from its own per-frame
 * code for the box to stay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMods.Shared
{
    /// <summary>An ability box on the HUD: letter, title, subtitle, value and a fill bar. It
    /// stays while it is shown every frame.</summary>
    public sealed class AbilityHud : MonoBehaviour
    {
        public enum Placement { BottomLeft }

        /// <summary>
        /// Static so that every caller writes into the same box; it is null until the first Show
        /// builds it.
        /// </summary>
        static AbilityHud _hud;
        GameObject _box;
        TextMeshProUGUI _letter, _title, _subtitle, _value;
        Image _fill;
        bool _shown;

        public static void Show(string letter, string title, string subtitle, Color colour, float fill,
            string value, Placement placement)
        {
            if (_hud == null) _hud = BookUi.Overlay("AbilityHud", 5000).gameObject.AddComponent<AbilityHud>().Build();
            _hud._letter.text = letter;
            _hud._title.text = title;
            _hud._subtitle.text = subtitle;
            _hud._value.text = value;
            _hud._fill.color = colour;
            // Unity clamps fillAmount to 0..1, so fill is a fraction: 0.25 shows a quarter of the
            // bar.
            _hud._fill.fillAmount = fill;
            _hud._box.SetActive(true);
            _hud._shown = true;
        }

        AbilityHud Build()
        {
            // Placed bottom left, the one placement.
            RectTransform box = BookUi.Panel(transform, "Box", BookUi.Night).rectTransform;
            // Both anchors sit at the bottom-left corner, so the offsets are pixels from that
            // corner: 24,24 to 364,124 gives a box 340 wide and 100 high, 24 in from each edge.
            box.anchorMin = box.anchorMax = Vector2.zero;
            box.offsetMin = new Vector2(24f, 24f);
            box.offsetMax = new Vector2(364f, 124f);
            BookUi.Vertical(box.gameObject, 4f, new RectOffset(12, 12, 10, 10));
            _box = box.gameObject;
            _letter = BookUi.Text(box, "", 26f, BookUi.Gold, FontStyles.Bold, TextAlignmentOptions.Left);
            _title = BookUi.Text(box, "", 18f, BookUi.PaperLight, FontStyles.Bold, TextAlignmentOptions.Left);
            _subtitle = BookUi.Text(box, "", 14f, BookUi.PaperLight, FontStyles.Normal, TextAlignmentOptions.Left);
            _value = BookUi.Text(box, "", 22f, BookUi.PaperLight, FontStyles.Bold, TextAlignmentOptions.Left);
            _fill = BookUi.Panel(box, "Fill", BookUi.Gold);
            // Filled makes fillAmount draw only part of the image, which is what turns the panel
            // into a bar.
            _fill.type = Image.Type.Filled;
            BookUi.Size(_fill, 8f);
            return this;
        }

        void Update()
        {
            // The box is hidden if no Show came since the last Update; resetting the flag means
            // the next frame needs a fresh Show.
            if (!_shown) _box.SetActive(false);
            _shown = false;
        }
    }
}
