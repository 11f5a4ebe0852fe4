/*
 * Shows the config window, toggled by F8 and built from ModConfigRegistry.Mods each time it opens.
 * For each mod it shows a title line with an on/off button, then each chapter's heading and wiki
 * text in French or English according to Translations.IsFrench. After those comes one row per
 * setting, with - and + buttons that step by 1 within the bounds. Every button goes through
 * Change, which applies the edit and rebuilds the window so all shown values are current. The
 * cursor is requested on open and released on close.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMods.Shared
{
    /// <summary>The in-game config panel (F8): each registered mod with its on/off, its
    /// chapters and wiki text, and each setting with - and + within its bounds.</summary>
    public sealed class ModConfigPanel : MonoBehaviour
    {
        public const KeyCode Key = KeyCode.F8;
        static ModConfigPanel _installed;
        Canvas _window;

        public static void EnsureInstalled()
        {
            // A second call does nothing once the object exists, so every mod may call this.
            if (_installed == null) _installed = new GameObject("ModConfigPanel").AddComponent<ModConfigPanel>();
        }

        void Update()
        {
            // Acts only on the frame the key goes down, not while it is held.
            if (!Input.GetKeyDown(Key)) return;
            if (_window == null)
            {
                CursorControl.Request();
                Build();
            }
            else
            {
                Destroy(_window.gameObject);
                _window = null;
                CursorControl.Release();
            }
        }

        void Build()
        {
            _window = BookUi.Overlay("ModConfigPanel", 5300);
            RectTransform root = BookUi.Centered(BookUi.Panel(_window.transform, "Panel", BookUi.Page, 18f, true).rectTransform, 1000f, 760f);
            BookUi.Vertical(root.gameObject, 6f, new RectOffset(30, 30, 24, 24));
            foreach (ModConfigRegistry.Entry m in ModConfigRegistry.Mods)
            {
                Transform title = Line(root);
                BookUi.Text(title, m.Name, 24f, BookUi.Ink, FontStyles.Bold, TextAlignmentOptions.Left);
                // The label is fixed when the window is built; it updates only because Change
                // rebuilds the window.
                BookUi.Button(title, m.Get() ? Translations.Text("Actif : oui", "Active: yes") : Translations.Text("Actif : non", "Active: no"),
                    BookUi.Gold, BookUi.PaperLight, 16f, () => Change(() => m.Set(!m.Get())), 10f);
                foreach (string[] chapter in m.Chapters)
                {
                    // A chapter is id, heading, French text and English text; the id names the
                    // object, and the two wiki texts stay empty until Wiki fills them.
                    RectTransform box = BookUi.Rect(root, chapter[0]);
                    BookUi.Vertical(box.gameObject, 4f);
                    BookUi.Text(box, chapter[1], 17f, BookUi.Red, FontStyles.Bold, TextAlignmentOptions.Left);
                    BookUi.Text(box, Translations.IsFrench() ? chapter[2] : chapter[3], 14f, BookUi.Ink, FontStyles.Normal, TextAlignmentOptions.Left);
                }
                foreach (ModConfigRegistry.Setting s in m.Settings)
                {
                    Transform row = Line(root);
                    BookUi.Button(row, "- " + s.Label, BookUi.LeatherDark, BookUi.PaperLight, 15f,
                        () => Change(() => s.Set(Mathf.Clamp(s.Get() - 1f, s.Min, s.Max))), 8f);
                    // Shows the value and its bounds, for example 3 (1 – 10).
                    BookUi.Text(row, s.Get() + " (" + s.Min + " – " + s.Max + ")", 15f, BookUi.Ink, FontStyles.Bold, TextAlignmentOptions.Center);
                    BookUi.Button(row, "+ " + s.Label, BookUi.LeatherDark, BookUi.PaperLight, 15f,
                        () => Change(() => s.Set(Mathf.Clamp(s.Get() + 1f, s.Min, s.Max))), 8f);
                }
            }
        }

        static Transform Line(Transform parent)
        {
            GameObject go = BookUi.Rect(parent, "Line").gameObject;
            BookUi.Horizontal(go, 10f, TextAnchor.MiddleLeft);
            // A fixed 32-pixel height keeps each line the same size inside the vertical layout.
            go.AddComponent<LayoutElement>().preferredHeight = 32f;
            return go.transform;
        }

        /// <summary>Applies a change and shows the panel anew.</summary>
        void Change(System.Action change)
        {
            change();
            // The cursor is not touched here, so opening and closing still pair one Request with
            // one Release; Build then sets the new window.
            Destroy(_window.gameObject);
            Build();
        }
    }
}
