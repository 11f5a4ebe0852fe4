using System;
using UnityEngine;
using TMPro;

namespace LycansMods.Shared
{
    /// <summary>3D nameplates for the world (a dead player's name, above his head).
    /// A world TextMeshPro uses the same font the action prompt already renders
    /// with, found through the already-loaded GameUI — no bundled font.</summary>
    public static class WorldText
    {
        // The game's UI font — kept once resolved.
        static TMP_FontAsset _font;

        /// <summary>
        /// Returns null when no font can be found or when building fails, so callers must handle a
        /// missing nameplate.
        /// </summary>
        public static TextMeshPro Create(Transform parent, Vector3 localPosition,
            float size, Color color, string text)
        {
            GameObject go = null;
            try
            {
                TMP_FontAsset font = Font();
                if (font == null) return null;
                go = new GameObject("WorldText");
                // The object stays inactive until font, size, colour and text are set, so the
                // TextMeshPro is first activated with its final settings.
                go.SetActive(false);
                go.transform.SetParent(parent, false);
                go.transform.localPosition = localPosition;
                TextMeshPro t = go.AddComponent<TextMeshPro>();
                t.font = font;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.color = color;
                t.text = text;
                go.SetActive(true);
                return t;
            }
            catch (Exception e)
            {
                Log.Warning("[WorldText] Texte impossible : " + e.Message);
                // Destroys the half-built object so a failure leaves nothing under the parent.
                if (go != null) UnityEngine.Object.Destroy(go);
                return null;
            }
        }

        static TMP_FontAsset Font()
        {
            // Only a found font is kept. If every lookup fails, `_font` stays null and the search
            // runs again on the next call, for example once GameUI has loaded.
            if (_font != null) return _font;
            // The game's own UI font: GameUI is already loaded, and its action
            // prompt is rendered with it.
            GameUI ui = GameManager.Instance != null ? GameManager.Instance.gameUI : null;
            TextMeshProUGUI source = ui != null && ui.actionShortcut != null
                ? ui.actionShortcut.GetComponent<TextMeshProUGUI>() : null;
            _font = source != null ? source.font : null;
            // Falls back to TextMeshPro's default font when the game UI or its action prompt is
            // not available yet.
            if (_font == null) _font = TMP_Settings.defaultFontAsset;
            if (_font == null)
            {
                // Last resort: any asset the game already holds.
                TMP_FontAsset[] any = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                // Takes whichever loaded asset is listed first.
                _font = any.Length != 0 ? any[0] : null;
            }
            return _font;
        }
    }
}
