/*
 * Shows text messages stacked at the top centre of an overlay canvas at order 5200, each removed
 * after its own duration. Show creates the canvas and the list on first use, adds a text and
 * records its end time. Update destroys each text whose time has passed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>Short messages at the top of the screen, each gone after its time.</summary>
    public sealed class ModToast : MonoBehaviour
    {
        static ModToast _toasts;
        readonly List<KeyValuePair<GameObject, float>> _shown = new List<KeyValuePair<GameObject, float>>();
        RectTransform _list;

        public static void Show(string text, float seconds)
        {
            if (_toasts == null)
            {
                Canvas canvas = BookUi.Overlay("ModToast", 5200);
                _toasts = canvas.gameObject.AddComponent<ModToast>();
                _toasts._list = BookUi.Rect(canvas.transform, "Toasts");
                _toasts._list.anchorMin = _toasts._list.anchorMax = new Vector2(0.5f, 1f);
                BookUi.Vertical(_toasts._list.gameObject, 6f);
            }
            GameObject toast = BookUi.Text(_toasts._list, text, 22f, BookUi.PaperLight, FontStyles.Bold,
                TextAlignmentOptions.Center).gameObject;
            // Unscaled time keeps toasts expiring while timeScale is 0; a toast shown at 10 s for
            // 3 s goes at the first Update at or after 13 s.
            _toasts._shown.Add(new KeyValuePair<GameObject, float>(toast, Time.unscaledTime + seconds));
        }

        void Update()
        {
            // Walks backwards so that RemoveAt does not shift entries not yet checked.
            for (int i = _shown.Count - 1; i >= 0; i--)
                if (Time.unscaledTime >= _shown[i].Value)
                {
                    Destroy(_shown[i].Key);
                    _shown.RemoveAt(i);
                }
        }
    }
}
