/*
 * Draws a two-page book overlay for dead players, builds it once on the first Open, and then only
 * shows or hides it. While it is open, Update calls Refresh every quarter second of unscaled time.
 * Refresh reads Plugin.State and the local player, fills in the texts, and rebuilds the roster and
 * event buttons only when a key string built from their contents changes. It then enables each
 * button from the game state, the player's points and Plugin.Cost. Other mods add sections and
 * pages through AfterlifeHooks as Hashtables with "id", "fr", "en", "build" and "refresh" entries;
 * sections also carry "order" and "visible". Each button click goes to Plugin.Request with an act
 * id and an argument: the chosen player index, 0, or an event index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LycansMods.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMod.Afterlife
{
    /// <summary>The book the dead carry. A player picks a living soul and spends
    /// his influence on powers, on the harvest of the next cycle
    /// (<see cref="AfterlifeState.NextHarvest"/>) and on night events.</summary>
    internal sealed class AfterlifeBook : MonoBehaviour
    {
        /// <summary>
        /// Used for the influence text and for every power button made by Act.
        /// </summary>
        static readonly Color Violet = new Color(0.36f, 0.25f, 0.52f);

        Canvas _window;
        /// <summary>
        /// Index of the chosen living player, -1 until a roster button is clicked; Act's player
        /// powers read it at click time.
        /// </summary>
        int _target = -1;
        bool _open;
        /// <summary>
        /// Unscaled time of the next timed Refresh; Refresh moves it 0.25 s ahead.
        /// </summary>
        float _nextRefresh;
        /// <summary>
        /// Last key built by RefreshRoster from the target and the living indexes; null forces the
        /// roster to be rebuilt.
        /// </summary>
        string _rosterKey;
        /// <summary>
        /// Visibility and refresh callbacks from mod sections; filled only during Build and run in
        /// that order on each Refresh.
        /// </summary>
        readonly List<Action> _sectionRefresh = new List<Action>();
        readonly List<Button> _events = new List<Button>();
        /// <summary>
        /// Powers and every mod page; stays empty when no mod registers a page, because then no
        /// tabs are built.
        /// </summary>
        readonly List<GameObject> _pages = new List<GameObject>();
        TextMeshProUGUI _points, _harvest, _voice, _hint;
        RectTransform _roster;
        GameObject _voiceRow;
        Button _swift, _stamina, _slow, _up, _down, _doors, _potions;
        Button _hurry;
        RectTransform _eventBox;
        /// <summary>
        /// Starts null, so the first RefreshEvents always builds, even when the key is "".
        /// </summary>
        string _eventKey;
        TextMeshProUGUI _eventTitle;
        /// <summary>
        /// Refresh callback of the page whose tab was clicked last; null for Powers and before any
        /// tab click.
        /// </summary>
        Action _pageRefresh;

        public bool IsOpen { get { return _open; } }

        public PlayerController SelectedPlayer
        {
            get
            {
                PlayerController p = PlayerLookup.ByIndex(_target);
                // A player who has died since being chosen reads as no selection.
                return p == null || p.IsDead ? null : p;
            }
        }

        public void Toggle() { if (_open) Close(); else Open(); }

        public void Open()
        {
            // The guard keeps CursorControl.Request paired with a single Release in Close; _window
            // is kept, so Build runs only once.
            if (_open) return;
            if (_window == null) Build();
            _open = true;
            _window.gameObject.SetActive(true);
            CursorControl.Request();
            // Forces a roster rebuild on this Refresh, since players may have died while the book
            // was closed.
            _rosterKey = null;
            Refresh();
        }

        public void Close()
        {
            if (!_open) return;
            _open = false;
            _window.gameObject.SetActive(false);
            CursorControl.Release();
        }

        void Update()
        {
            // No periodic work while the book is closed.
            if (_open && Time.unscaledTime >= _nextRefresh) Refresh();
        }

        // ----------------------------------------------------------------
        // Pages registered by other mods: each gets a tab below the book, beside
        // Powers, and takes the right page when chosen.
        void BuildModPages(RectTransform book, RectTransform rightPage, RectTransform powers)
        {
            // With no mod pages, Powers is the only right-hand page and has no tab strip.
            if (AfterlifeHooks.Pages().Count == 0) return;
            RectTransform tabs = BookUi.Rect(book, "Tabs");
            tabs.anchorMin = new Vector2(0f, 0f);
            tabs.anchorMax = new Vector2(1f, 0f);
            // Places the strip below the book's bottom edge, 46 px tall (from -78 to -32).
            tabs.offsetMin = new Vector2(0f, -78f);
            tabs.offsetMax = new Vector2(0f, -32f);
            BookUi.Horizontal(tabs.gameObject, 12f, TextAnchor.MiddleCenter);
            // The Powers tab passes a null refresh, so choosing it stops the last mod page's
            // refresh from running.
            AddTab(tabs, Translations.Text("Pouvoirs", "Powers"), powers.gameObject, null);
            foreach (object o in AfterlifeHooks.Pages())
            {
                Hashtable page = o as Hashtable;
                if (page == null) continue;
                RectTransform area = BookUi.FillParent(
                    BookUi.Rect(rightPage, page["id"] as string), 0f, 0f, 0f, 0f);
                BookUi.Vertical(area.gameObject, 8f, new RectOffset(46, 44, 30, 22));
                // A failing build is logged, and the page still gets its tab, possibly half built.
                try
                {
                    (page["build"] as Action<Transform>)?.Invoke(area);
                }
                catch (Exception e)
                {
                    Log.Error("[Afterlife] Page « " + page["id"] + " » en erreur : " + e);
                }
                // Mod pages start hidden; Powers stays the visible page until a tab is clicked.
                area.gameObject.SetActive(false);
                AddTab(tabs, (Translations.IsFrench() ? page["fr"] : page["en"]) as string,
                    area.gameObject, page["refresh"] as Action);
            }
        }

        void AddTab(Transform tabs, string label, GameObject page, Action refresh)
        {
            _pages.Add(page);
            BookUi.Size(BookUi.Button(tabs, label, BookUi.LeatherDark, BookUi.PaperLight, 17f,
                () =>
                {
                    // Each tab shows its own page and hides every other page registered in _pages.
                    foreach (GameObject p in _pages) p.SetActive(p == page);
                    _pageRefresh = refresh;
                }, 12f), 42f, 190f);
        }

        void Build()
        {
            _window = BookUi.Overlay("LycansAfterlifeBook", 5100);
            Transform root = _window.transform;
            BookUi.FillParent(BookUi.Panel(root, "Night", BookUi.Night, 0f, true).rectTransform, 0f, 0f, 0f, 0f);
            RectTransform book = BookUi.Centered(BookUi.Rect(root, "Book"), 1240f, 740f);
            // The leather panels reach 22 px and 8 px beyond the book. Added before the pages,
            // they draw underneath them as a border.
            BookUi.FillParent(BookUi.Panel(book, "Leather", BookUi.Leather, 26f).rectTransform,
                -22f, -22f, -22f, -22f);
            BookUi.FillParent(BookUi.Panel(book, "LeatherEdge", BookUi.LeatherDark, 18f).rectTransform,
                -8f, -8f, -8f, -8f);
            // Two parchment pages: left for the living, right for the spells.
            RectTransform left = BookUi.Panel(book, "PageLeft", BookUi.Page).rectTransform;
            left.anchorMin = Vector2.zero;
            left.anchorMax = new Vector2(0.5f, 1f);
            left.offsetMin = left.offsetMax = Vector2.zero;
            RectTransform right = BookUi.Panel(book, "PageRight", BookUi.PageRight).rectTransform;
            right.anchorMin = new Vector2(0.5f, 0f);
            right.anchorMax = Vector2.one;
            right.offsetMin = right.offsetMax = Vector2.zero;
            // Powers fills the right page so mod pages, built in the same area, can take its
            // place.
            RectTransform powers = BookUi.FillParent(BookUi.Rect(right, "Powers"), 0f, 0f, 0f, 0f);
            // Added after both pages, so it draws over the seam between them.
            BookUi.Centered(BookUi.Panel(book, "Spine", new Color(0.13f, 0.08f, 0.05f, 0.85f)).rectTransform,
                34f, 740f);
            BookUi.Vertical(left.gameObject, 10f, new RectOffset(50, 46, 38, 26));
            BookUi.Vertical(powers.gameObject, 7f, new RectOffset(46, 44, 30, 22));
            BookUi.Text(left, Translations.Text("GRIMOIRE DES DÉFUNTS", "BOOK OF THE DEPARTED"), 14f,
                BookUi.Red, FontStyles.Bold, TextAlignmentOptions.TopLeft).characterSpacing = 8f;
            BookUi.Text(left, Translations.Text("L'Au-delà", "The Afterlife"), 40f, BookUi.Ink,
                FontStyles.Bold, TextAlignmentOptions.TopLeft);
            // Influence and hint texts stay empty until Refresh fills them.
            _points = BookUi.Text(left, "", 20f, Violet, FontStyles.Bold, TextAlignmentOptions.TopLeft);
            _hint = BookUi.Text(left, "", 15f, BookUi.InkSoft, FontStyles.Italic, TextAlignmentOptions.TopLeft);
            BookUi.Size(_hint, 22f);
            _voiceRow = BookUi.Rect(left, "Voice").gameObject;
            BookUi.Horizontal(_voiceRow, 12f, TextAnchor.MiddleLeft);
            _voiceRow.AddComponent<LayoutElement>().preferredHeight = 44f;
            _voice = BookUi.Text(_voiceRow.transform, "", 17f, BookUi.Ink, FontStyles.Normal,
                TextAlignmentOptions.TopLeft);
            BookUi.Size(_voice, -1f, 300f);
            BookUi.Size(BookUi.Button(_voiceRow.transform,
                    Translations.Text("Changer", "Switch"), BookUi.Gold, BookUi.PaperLight, 16f,
                    DeadHooks.ToggleVoice, 12f),
                38f, 140f);
            // The vote to shorten the meeting, with no target.
            _hurry = BookUi.Button(left, "", BookUi.Red, BookUi.PaperLight, 17f,
                () => Plugin.Request(Plugin.ActHurry, 0), 10f);
            // Hidden and enabled only during a meeting; see Refresh.
            BookUi.Size(_hurry, 40f, -1f);

            BookUi.Text(left, Translations.Text("LES VIVANTS", "THE LIVING"), 14f, BookUi.Red,
                FontStyles.Bold, TextAlignmentOptions.TopLeft).characterSpacing = 4f;
            RectTransform rosterArea = BookUi.Rect(left, "Roster");
            rosterArea.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;
            // Scroll content that RefreshRoster clears and refills with one button per living
            // player.
            _roster = BookUi.Scroll(rosterArea, 4f);

            RectTransform sectionArea = BookUi.Rect(powers, "Sections");
            sectionArea.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;
            RectTransform list = BookUi.Scroll(sectionArea, 7f);
            // Mod sections go at the top of the scroll list, before the built-in sections.
            BuildModSections(list);
            Section(list, Translations.Text("SUR LE VIVANT CHOISI", "ON THE CHOSEN LIVING PLAYER"));
            Transform actRow = Row(list);
            // The true flag makes these three send _target as their argument.
            _swift = Act(actRow, Translations.Text("Élan", "Rush"), Plugin.ActSwift, true);
            _stamina = Act(actRow, Translations.Text("Souffle", "Breath"), Plugin.ActStamina, true);
            _slow = Act(actRow, Translations.Text("Entrave", "Hinder"), Plugin.ActSlow, true);
            Section(list, Translations.Text("RÉCOLTE DU PROCHAIN CYCLE", "HARVEST OF THE NEXT CYCLE"));
            _harvest = BookUi.Text(list, "", 19f, BookUi.Ink, FontStyles.Bold, TextAlignmentOptions.TopLeft);
            Transform harvestRow = Row(list);
            _down = Act(harvestRow, Translations.Text("Flétrir", "Wither"), Plugin.ActHarvestDown, false);
            _up = Act(harvestRow, Translations.Text("Bénir", "Bless"), Plugin.ActHarvestUp, false);

            // Title and box start empty; RefreshEvents fills them in.
            _eventTitle = BookUi.Text(list, "", 14f, BookUi.Red, FontStyles.Bold, TextAlignmentOptions.TopLeft);
            _eventTitle.characterSpacing = 3f;
            _eventBox = BookUi.Rect(list, "Events");
            BookUi.Vertical(_eventBox.gameObject, 6f);

            // This row sits on the Powers page itself, below the scroll list rather than inside
            // it, so Close stays in view.
            Transform powerRow = Row(powers);
            _doors = Act(powerRow, Translations.Text("Portes", "Doors"), Plugin.ActDoors, false);
            _potions = Act(powerRow, Translations.Text("Potions", "Potions"), Plugin.ActPotions, false);
            BookUi.Size(BookUi.Button(powerRow,
                    Translations.Text("Fermer", "Close") + " (" + Plugin.KeyName + ")",
                    BookUi.Red, BookUi.PaperLight, 17f, Close, 12f), 38f, -1f, 1f);
            // Runs last, so the Powers page is complete before it becomes the first tab's page.
            BuildModPages(book, right, powers);
        }

        static Transform Row(Transform parent)
        {
            GameObject go = BookUi.Rect(parent, "Row").gameObject;
            BookUi.Horizontal(go, 10f, TextAnchor.MiddleCenter).childForceExpandWidth = true;
            go.AddComponent<LayoutElement>().preferredHeight = 38f;
            return go.transform;
        }

        Button Act(Transform parent, string label, int act, bool onPlayer)
        {
            // If Plugin.Cost returns 3 for the act, the caption reads "Rush · 3".
            string caption = label + " · " + Plugin.Cost(act);
            Button b = BookUi.Button(parent, caption, Violet, BookUi.PaperLight, 17f,
                () => Plugin.Request(act, onPlayer ? _target : 0), 10f);
            BookUi.Size(b, 38f, -1f, 1f);
            return b;
        }

        // ----------------------------------------------------------------
        // Buttons whose cost cannot be met, or whose time has passed, stop
        // accepting input.
        void Refresh()
        {
            // The next time is set before the early return below, so missing state still throttles
            // retries to 0.25 s.
            _nextRefresh = Time.unscaledTime + 0.25f;
            // The chosen mod page refreshes even when state or the local player is missing.
            _pageRefresh?.Invoke();
            AfterlifeState s = Plugin.State;
            PlayerController me = PlayerController.Local;
            if (s == null || me == null) return;
            int points = s.Points(me.Index);
            // Every power below needs the Play state.
            bool play = GameManager.LocalGameState == GameState.EGameState.Play;
            _points.text = Translations.Text("Influence : ", "Influence: ") + points + " / " + Plugin.MaxPoints;
            bool meeting = GameManager.LocalGameState == GameState.EGameState.Meeting;
            _hint.text = meeting
                ? Translations.Text("Vote pour abréger le meeting.", "Vote to shorten the meeting.")
                : "";
            _hurry.gameObject.SetActive(meeting);
            // After the local player's vote is counted, the button stays visible but is disabled
            // and its label changes.
            _hurry.interactable = meeting && !s.Hurried(me.Index);
            _hurry.GetComponentInChildren<TextMeshProUGUI>().text = s.Hurried(me.Index)
                ? Translations.Text("Vote compté", "Vote counted")
                : Translations.Text("Abréger le meeting", "Shorten the meeting") + " · -" +
                  Plugin.HurrySeconds + " s";
            // The voice row shows only when DeadHooks.HasVoice is true.
            _voiceRow.SetActive(DeadHooks.HasVoice);
            _voice.text = Translations.Text("Voix des vivants : ", "Voices of the living: ") +
                          (DeadHooks.HearLiving
                              ? Translations.Text("<b>audibles</b>", "<b>on</b>")
                              : Translations.Text("<b>coupées</b>", "<b>off</b>"));

            // Roster first, so a change of target is drawn before the player power buttons are
            // enabled from it.
            RefreshRoster();
            foreach (Action refresh in _sectionRefresh) refresh();
            RefreshEvents(s, points, play);
            // Potions also needs at least one potion left in the game.
            _potions.interactable = play && GameManager.Instance.PotionsCount > 0 && points >= Plugin.Cost(Plugin.ActPotions);
            // Doors is usable only while DoorsSpent is 0.
            _doors.interactable = play && s.DoorsSpent == 0 && points >= Plugin.Cost(Plugin.ActDoors);

            PlayerController target = PlayerLookup.ByIndex(_target);
            // A target index of -1, or a target who has died, disables all three player powers.
            bool living = target != null && !target.IsDead;
            _swift.interactable = living && play && points >= Plugin.Cost(Plugin.ActSwift);
            _stamina.interactable = living && play && points >= Plugin.Cost(Plugin.ActStamina);
            _slow.interactable = living && play && points >= Plugin.Cost(Plugin.ActSlow);

            int pct = s.NextHarvest;
            // Positive values get a "+". For NextHarvest 10 and HarvestPercent -5 the text is "+10
            // %  ·  current: -5 %"; zero prints as "0 %".
            _harvest.text = (pct > 0 ? "+" : "") + pct + " %  ·  " +
                            Translations.Text("en cours : ", "current: ") +
                            (s.HarvestPercent > 0 ? "+" : "") + s.HarvestPercent + " %";
            // Bless needs pct below HarvestLimit and Wither needs it above -HarvestLimit. If the
            // limit were 20, pct 20 disables Bless but leaves Wither enabled.
            _up.interactable = play && pct < Plugin.HarvestLimit && points >= Plugin.Cost(Plugin.ActHarvestUp);
            _down.interactable = play && pct > -Plugin.HarvestLimit && points >= Plugin.Cost(Plugin.ActHarvestDown);
        }

        void BuildModSections(Transform parent)
        {
            // Entries that are not Hashtables are dropped.
            var sections = new List<Hashtable>();
            foreach (object o in AfterlifeHooks.Sections())
            {
                Hashtable h = o as Hashtable;
                if (h != null) sections.Add(h);
            }
            // Ascending by "order", which must be a boxed int or the cast throws. List.Sort is not
            // stable, so sections with equal orders may swap.
            sections.Sort((a, b) => ((int)a["order"]).CompareTo((int)b["order"]));
            foreach (Hashtable record in sections)
            {
                TextMeshProUGUI title = Section(parent,
                    (Translations.IsFrench() ? record["fr"] : record["en"]) as string);
                RectTransform box = BookUi.Rect(parent, record["id"] as string);
                Func<bool> visible = record["visible"] as Func<bool>;
                // The visibility check is added before the section's own refresh, so it hides or
                // shows both title and box on each Refresh.
                if (visible != null)
                    _sectionRefresh.Add(() =>
                    {
                        bool show = visible();
                        title.gameObject.SetActive(show);
                        box.gameObject.SetActive(show);
                    });
                BookUi.Vertical(box.gameObject, 6f);
                // A failing build is logged; the title and box remain, and the refresh is still
                // registered.
                try
                {
                    (record["build"] as Action<Transform>)?.Invoke(box);
                }
                catch (Exception e)
                {
                    Log.Error("[Afterlife] Section « " + record["id"] + " » en erreur : " + e);
                }
                Action refresh = record["refresh"] as Action;
                if (refresh != null) _sectionRefresh.Add(refresh);
            }
        }

        void RefreshEvents(AfterlifeState state, int points, bool play)
        {
            List<Hashtable> events = Plugin.Events();
            string key = "";
            for (int i = 0; i < events.Count; i++)
                if (Plugin.EventAllowed(events[i]) || state.EventSpent != 0) key += i + ",";
            // Buttons are recreated only when the set changes, not every 0.25 s.
            if (key != _eventKey)
            {
                _eventKey = key;
                _events.Clear();
                // Old buttons are destroyed and _events is emptied, so stale buttons are never
                // enabled below.
                Clear(_eventBox);
                Transform row = null;
                int shown = 0;
                for (int i = 0; i < events.Count; i++)
                {
                    if (!Plugin.EventAllowed(events[i]) && state.EventSpent == 0) continue;
                    // Two buttons per row: shown 0 creates a row, 1 shares it, 2 starts a new one.
                    if (shown++ % 2 == 0) row = Row(_eventBox);
                    // Copy of `i` so each button sends its own event index as the event act's argument.
                    int index = i;
                    Button b = BookUi.Button(row,
                        (Translations.IsFrench() ? events[i]["fr"] : events[i]["en"]) as string,
                        BookUi.Red, BookUi.PaperLight, 15f, () => Plugin.Request(Plugin.ActEvent, index), 10f);
                    BookUi.Size(b, 38f, -1f, 1f);
                    _events.Add(b);
                }
            }
            // With no event listed, the section title is hidden too.
            bool any = _events.Count > 0;
            _eventTitle.gameObject.SetActive(any);
            // The status shows in priority order: already spent, then daytime, then the cost.
            string status = state.EventSpent != 0
                ? Translations.Text("DÉJÀ APPELÉ CE CYCLE", "ALREADY CALLED THIS CYCLE")
                : !Plugin.IsNight
                    ? Translations.Text("LA NUIT SEULEMENT", "AT NIGHT ONLY")
                    : Plugin.Cost(Plugin.ActEvent) + Translations.Text(" POINTS", " POINTS");
            _eventTitle.text = Translations.Text("APPELER UN ÉVÉNEMENT · ", "CALL AN EVENT · ") + status;
            // One rule enables or disables all event buttons together.
            bool allowed = play && Plugin.IsNight && state.EventSpent == 0 &&
                           points >= Plugin.Cost(Plugin.ActEvent);
            foreach (Button b in _events) b.interactable = allowed;
        }

        void Clear(Transform parent)
        {
            // Walks backward by index, so each index stays valid as children are destroyed.
            for (int i = parent.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }

        // ----------------------------------------------------------------
        void RefreshRoster()
        {
            // Every living player, sorted by index.
            List<PlayerController> living = new List<PlayerController>();
            // When PlayerLookup is not Ready, the list stays empty and the roster is cleared.
            if (PlayerLookup.Ready)
                PlayerRegistry.ForEach(delegate (PlayerController p)
                {
                    if (p != null && !p.IsDead) living.Add(p);
                });
            living.Sort((a, b) => a.Index.CompareTo(b.Index));

            // The target is part of the key, so a new choice redraws the highlight. Target 2 with
            // living 0, 2 and 5 gives "2|0,2,5,".
            string key = _target + "|";
            foreach (PlayerController p in living) key += p.Index + ",";
            if (key == _rosterKey) return;
            _rosterKey = key;

            Clear(_roster);
            foreach (PlayerController p in living)
            {
                int index = p.Index;
                bool chosen = index == _target;
                // The chosen player is drawn in gold with light text; the others use the row
                // colour and ink.
                Button b = BookUi.Button(_roster, p.PlayerData.Username.ToString(),
                    chosen ? BookUi.Gold : BookUi.Row, chosen ? BookUi.PaperLight : BookUi.Ink, 18f,
                    () =>
                    {
                        _target = index;
                        // Clearing the key makes the immediate Refresh rebuild the roster with the
                        // new highlight.
                        _rosterKey = null;
                        Refresh();
                    }, 10f);
                BookUi.Size(b, 40f);
            }
        }

        static TextMeshProUGUI Section(Transform parent, string title)
        {
            // Same red bold style as the built-in headings, so mod section titles match them.
            TextMeshProUGUI t = BookUi.Text(parent, title, 14f, BookUi.Red, FontStyles.Bold,
                TextAlignmentOptions.TopLeft);
            t.characterSpacing = 3f;
            return t;
        }
    }
}
