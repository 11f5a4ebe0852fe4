/*
 * Builds a host-only panel, toggled by F9, that lists the players to pick from and the commands
 * that mods register. Register appends the category, label, action and ready test to one static
 * list, and its first call creates the single panel object. F9 opens the window only while
 * ModNetworkHub.Carrier exists with state authority, and it closes an open window. Every frame,
 * each button's interactable is re-read from its ready test. Clicking a player sets Selected and
 * rebuilds the window, so the title and the gold highlight follow the choice.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMods.Shared
{
    /// <summary>The host's admin panel (F9): the players to choose from, and the commands that
    /// mods register, by category, each usable while its ready() holds.</summary>
    public sealed class AdminCommands : MonoBehaviour
    {
        public const KeyCode Key = KeyCode.F9;
        /// <summary>
        /// Kept in registration order. A heading is printed only when a command's category differs
        /// from the one before it, so registering A, B, then A again shows heading A twice.
        /// </summary>
        static readonly List<Tuple<string, string, Action, Func<bool>>> Commands = new List<Tuple<string, string, Action, Func<bool>>>();
        static AdminCommands _panel;
        /// <summary>
        /// Pairs each live button with its ready test. It is emptied whenever the window is
        /// destroyed, so Update never touches destroyed buttons.
        /// </summary>
        readonly List<KeyValuePair<Button, Func<bool>>> _buttons = new List<KeyValuePair<Button, Func<bool>>>();
        Canvas _window;

        /// <summary>The player chosen in the panel, or null.</summary>
        public static PlayerController Selected { get; private set; }

        public static void Register(string category, string label, Action run, Func<bool> ready)
        {
            Commands.Add(Tuple.Create(category, label, run, ready));
            if (_panel == null) _panel = new GameObject("AdminCommands").AddComponent<AdminCommands>();
        }

        void Update()
        {
            if (Input.GetKeyDown(Key))
            {
                // Closing needs no authority check, so a window opened as host can always be
                // closed.
                if (_window != null) Close();
                else if (ModNetworkHub.Carrier != null && ModNetworkHub.Carrier.HasStateAuthority)
                {
                    // Paired with the Release in Close, so each open holds the cursor exactly
                    // once.
                    CursorControl.Request();
                    Build();
                }
            }
            // Runs every frame even with no window open; the list is then empty and nothing
            // happens.
            foreach (KeyValuePair<Button, Func<bool>> b in _buttons) b.Key.interactable = b.Value();
        }

        void Close()
        {
            Destroy(_window.gameObject);
            _window = null;
            _buttons.Clear();
            CursorControl.Release();
        }

        void Build()
        {
            _window = BookUi.Overlay("AdminCommands", 5300);
            RectTransform root = BookUi.Centered(BookUi.Panel(_window.transform, "Panel", BookUi.LeatherDark, 18f, true).rectTransform, 900f, 720f);
            BookUi.Vertical(root.gameObject, 6f, new RectOffset(24, 24, 20, 20));
            BookUi.Text(root, "Admin" + (Selected != null ? " · " + Selected.PlayerData.Username : ""), 24f,
                BookUi.PaperLight, FontStyles.Bold, TextAlignmentOptions.Left);
            Transform players = BookUi.Rect(root, "Players");
            BookUi.Horizontal(players.gameObject, 8f, TextAnchor.MiddleLeft);
            // Player buttons appear only once PlayerLookup.Ready holds; before that the row stays
            // empty.
            if (PlayerLookup.Ready)
                PlayerRegistry.ForEach(p =>
                {
                    BookUi.Button(players, p.PlayerData.Username, p == Selected ? BookUi.Gold : BookUi.Row,
                        BookUi.Ink, 16f, () => { Selected = p; Destroy(_window.gameObject); _buttons.Clear(); Build(); }, 8f);
                });
            string category = null;
            foreach (Tuple<string, string, Action, Func<bool>> command in Commands)
            {
                if (command.Item1 != category)
                {
                    category = command.Item1;
                    BookUi.Text(root, category, 18f, BookUi.Gold, FontStyles.Bold, TextAlignmentOptions.Left);
                }
                Button b = BookUi.Button(root, command.Item2, BookUi.Red, BookUi.PaperLight, 15f, command.Item3, 8f);
                // Set at build time too, so the first frame already shows the right state before
                // Update refreshes it.
                b.interactable = command.Item4();
                _buttons.Add(new KeyValuePair<Button, Func<bool>>(b, command.Item4));
            }
        }
    }
}
