using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using Fusion;
using UnityEngine;
using LycansMods.Shared;

namespace LycansMod.Afterlife
{
    [BepInPlugin(Guid, Name, Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        // ---- Play with the dead ------------------------------------------------
        // When a player dies, they keep an influence on the living and a book (N).
        // Points are earned on death and at every meeting, and spent on the book's
        // actions, which the state authority checks and performs.

        /// <summary>The plugin's id, also used as its registry key.</summary>
        public const string Guid = "lycans.afterlife";

        /// <summary>The mod's own name, version and test marker. Declared once here so
        /// the BepInPlugin attribute, the config panel and the load log line agree.</summary>
        public const string Name    = "Lycans Afterlife";
        public const string Version = "1.1.1";
        public const string Status  = "test";

        /// <summary>
        /// Every act id must stay within 0..255, because the id travels in the low byte of the
        /// request value.
        /// </summary>
        internal const int ActSwift = 1, ActStamina = 2, ActSlow = 3, ActHarvestUp = 4,
                           ActHarvestDown = 5, ActEvent = 7, ActDoors = 8, ActPotions = 9, ActHurry = 10;

        internal const int HarvestStep = 25;
        internal const int HarvestLimit = 50;

        /// <summary>The client -> server action request for every server-authority
        /// action of the book (blessing, curse, harvest, event, doors, potions, hurry),
        /// and the two echoes the server sends back: a refused event and a shortened
        /// meeting.</summary>
        const string ActAction     = "afterlife.act";
        const string RefusedAction = "afterlife.refused";
        const string HurriedAction = "afterlife.hurried";

        /// <summary>The Afterlife's two rule passes: the harvest scales the collected
        /// loot, the lifts and slows are movement contributions.</summary>
        const int LootPriority     = 77;
        const int MovementPriority = 77;

        /// <summary>Priority of the meeting hand-out and the round-start reset.</summary>
        const int StatePriority    = 185;

        /// <summary>
        /// Multiplied into the speed by the movement rule while the target's swift or slow timer
        /// runs.
        /// </summary>
        const float SwiftFactor = 1.25f;
        const float SlowFactor  = 0.8f;

        static ConfigEntry<bool> _enabled;
        static ConfigEntry<KeyCode> _key;

        /// <summary>deaths already granted their points, by player index</summary>
        static readonly bool[] Granted = new bool[AfterlifeState.MaxPlayers];
        static ConfigEntry<int> _start, _perMeeting, _max;
        static ConfigEntry<int> _costBoost, _costCurse, _costHarvest, _costEvent, _costDoors, _costPotions;
        static ConfigEntry<float> _seconds, _stamina;

        /// <summary>the meeting-shortening vote: each dead player may vote once per
        /// meeting, for free, to cut the remaining time by a fixed step, down to a
        /// fixed floor</summary>
        static ConfigEntry<float> _hurrySeconds, _hurryFloor;

        AfterlifeBook _book;
        /// <summary>
        /// Set only for the duration of GenerateEffects in RerollPotions.
        /// </summary>
        static bool _rerolling;

        /// <summary>
        /// Null until the network carrier exists with its component. Every caller checks for null,
        /// and the admin commands are gated by `ready` for this.
        /// </summary>
        internal static AfterlifeState State
            => ModNetworkHub.Carrier?.GetComponent<AfterlifeState>();
        internal static bool Enabled => _enabled != null && _enabled.Value;

        internal static string KeyName => _key.Value.ToString();
        internal static int HurrySeconds => Mathf.RoundToInt(_hurrySeconds.Value);
        /// <summary>
        /// The floor of 1 guards the HUD ratio and the point caps against a zero or negative
        /// setting.
        /// </summary>
        internal static int MaxPoints => Mathf.Max(1, _max.Value);

        /// <summary>
        /// Hurry and unknown ids cost 0 here. The event's price is read directly in TriggerEvent.
        /// </summary>
        internal static int Cost(int act) { switch (act) {
            case ActSwift: case ActStamina: return _costBoost.Value;
            case ActSlow: return _costCurse.Value;
            case ActHarvestUp: case ActHarvestDown: return _costHarvest.Value;
            case ActEvent: return _costEvent.Value;
            case ActDoors: return _costDoors.Value;
            case ActPotions: return _costPotions.Value;
        } return 0; }

        /// <summary>the registered events, sorted by id for a stable order</summary>
        internal static List<Hashtable> Events()
        {
            var result = new List<Hashtable>();
            foreach (object item in EventHooks.All())
            {
                var entry = item as Hashtable;
                if (entry != null) result.Add(entry);
            }
            // The index a client sends for an event is resolved against this sorted list on the
            // server. An ordinal sort keeps the order the same on every machine, whatever the
            // registration order.
            result.Sort((a, b) => string.CompareOrdinal(a["id"] as string, b["id"] as string));
            return result;
        }

        internal static bool EventAllowed(Hashtable e)
        {
            var f = e["allowed"] as Func<bool>;
            // An event without an "allowed" delegate counts as not allowed.
            return f != null && f();
        }

        internal static bool IsNight => GameManager.LightingManager != null && GameManager.LightingManager.IsNight;

        void Awake()
        {
            // Log goes through the shared mod log API: the mod's own BepInEx logger
            // is handed over once.
            Log.Use(Logger);

            // Dev-gated mod: when developer mode is off, nothing below runs (no hooks).
            if (!DevMode.Guard(this, Name, Status)) return;

            // The section and key names are the stored config keys. Renaming one drops the value
            // saved under it.
            _enabled = Config.Bind("Général", "Active", true, "Les morts peuvent influencer la partie.");
            _key     = Config.Bind("Général", "Touche", KeyCode.N, "Mort : ouvrir / fermer le livre de l'Au-delà.");
            _start      = Config.Bind("Influence", "PointsEnMourant", 2, "Points reçus à la mort.");
            _perMeeting = Config.Bind("Influence", "PointsParMeeting", 1, "Points reçus par chaque mort à chaque meeting.");
            _max        = Config.Bind("Influence", "PointsMax", 5, "Plafond de points d'un mort.");
            _costBoost  = Config.Bind("Couts", "Benediction", 1, "Coût d'un élan ou d'un souffle.");
            _costCurse  = Config.Bind("Couts", "Malediction", 2, "Coût d'une entrave.");
            _costHarvest = Config.Bind("Couts", "Recolte", 2, "Coût d'un cran sur la récolte.");
            _costEvent  = Config.Bind("Couts", "Evenement", 3, "Coût du déclenchement d'un événement.");
            _costDoors  = Config.Bind("Couts", "Portes", 1, "Coût du renversement des portes.");
            _costPotions = Config.Bind("Couts", "Potions", 5, "Coût du nouveau tirage des effets de potions.");
            _hurrySeconds = Config.Bind("Meeting", "SecondesParVote", 10f, "Temps de discussion retiré par le vote de chaque mort.");
            _hurryFloor   = Config.Bind("Meeting", "SecondesMinimum", 15f, "Les morts ne peuvent pas descendre le meeting sous ce temps restant.");
            _seconds    = Config.Bind("Effets", "DureeSecondes", 30f, "Durée de l'élan et de l'entrave.");
            _stamina    = Config.Bind("Effets", "SoufflePourcent", 20f, "Endurance rendue par un souffle, en % du maximum.");

            ModRegistry.Register(Guid, "rule:afterlife");

            // Registry: the in-game config panel and the preparation menu.
            var configEntry = ModConfigRegistry.RegisterMod(Name, () => _enabled.Value, v => _enabled.Value = v);
            configEntry.Chapter("rules", "Les morts gardent une influence : bénédictions, récolte, événements.")
                .Wiki(
                "<b>Règle</b> · Une fois <b>mort</b>, appuie sur <b>N</b> pour ouvrir le livre de l'Au-delà.\n"
                + "• Tu reçois de l'<b>influence</b> en mourant, puis à chaque meeting.\n"
                + "• Dépense ton influence pour donner un <b>élan</b> ou un <b>souffle</b> à un vivant, ou l'<b>entraver</b>.\n"
                + "• Pèse sur la <b>récolte</b> du prochain cycle jour + nuit (de -50 à +50 %).\n"
                + "• Renverse toutes les <b>portes</b> : les ouvertes se ferment, les fermées s'ouvrent (une fois par cycle pour tous les morts ; les portes verrouillées ne bougent pas).\n"
                + "• Fais retirer les <b>effets des potions</b> : la liste de l'Alchimiste change, et chaque potion garde sa couleur mais prend le nouvel effet de cette couleur.\n"
                + "• Pendant le meeting, <b>vote pour l'abréger</b> : gratuit, une fois par mort et par meeting.\n"
                + "• La nuit, déclenche un <b>événement</b> (Chasse sauvage, Ka Maudite…) : un seul par cycle pour tous les morts.",
                "<b>Rule</b> · Once <b>dead</b>, press <b>N</b> to open the Afterlife book.\n"
                + "• You get <b>influence</b> when you die, then at every meeting.\n"
                + "• Spend influence to give a living player a <b>rush</b> or a <b>breath</b>, or to <b>hinder</b> them.\n"
                + "• Weigh on the <b>harvest</b> of the next day and night cycle (-50 to +50%).\n"
                + "• Flip every <b>door</b>: open ones close, closed ones open (once per cycle for all the dead; locked doors don't move).\n"
                + "• Redraw the <b>potion effects</b>: the Alchemist's list changes, and each potion keeps its colour but takes that colour's new effect.\n"
                + "• During the meeting, <b>vote to shorten it</b>: free, once per dead player and meeting.\n"
                + "• At night, trigger an <b>event</b> (Wild Hunt, Cursed Ka…): one per cycle for all the dead.");
            configEntry.AddInt("Points en mourant", () => _start.Value, v => _start.Value = v, 0, 10)
                .AddInt("Points par meeting", () => _perMeeting.Value, v => _perMeeting.Value = v, 0, 5)
                .AddInt("Points maximum", () => _max.Value, v => _max.Value = v, 1, 20)
                .AddInt("Coût d'une bénédiction", () => _costBoost.Value, v => _costBoost.Value = v, 0, 10)
                .AddInt("Coût d'une entrave", () => _costCurse.Value, v => _costCurse.Value = v, 0, 10)
                .AddInt("Coût d'un cran de récolte", () => _costHarvest.Value, v => _costHarvest.Value = v, 0, 10)
                .AddInt("Coût d'un événement", () => _costEvent.Value, v => _costEvent.Value = v, 0, 10)
                .AddInt("Coût des portes", () => _costDoors.Value, v => _costDoors.Value = v, 0, 10)
                .AddInt("Coût du tirage des potions", () => _costPotions.Value, v => _costPotions.Value = v, 0, 20)
                .AddFloat("Temps retiré par vote de mort (s)", () => _hurrySeconds.Value, v => _hurrySeconds.Value = v, 1f, 60f)
                .AddFloat("Temps minimum du meeting (s)", () => _hurryFloor.Value, v => _hurryFloor.Value = v, 0f, 120f)
                .AddFloat("Durée des effets (s)", () => _seconds.Value, v => _seconds.Value = v, 5f, 120f)
                .AddFloat("Souffle (%)", () => _stamina.Value, v => _stamina.Value = v, 5f, 60f);
            ModConfigPanel.EnsureInstalled();
            // This state component holds the points, timers and once-per-cycle flags that every
            // client reads through State.
            ModNetworkHub.Register<AfterlifeState>();

            // While the potion effects are re-drawn, the stock hand-out of potions to
            // the Alchemist is held back.
            On.GameManager.GiveAlchemistPotions += (orig, self) =>
            {
                // While `_rerolling` is set, the stock hand-out is skipped so that re-drawing
                // effects gives the Alchemist no extra potions.
                if (!_rerolling) orig(self);
            };

            // Client -> server action request for every server-authority action
            // of the book: the authority performs the action and echoes the status
            // back through the matching receiver below; the request is paid while
            // handling, when the action is valid and granted.
            ActionRequests.Register(ActAction, (actor, value, _) => ServerAct(actor, value & 0xFF, value >> 8));
            ActionRequests.Register(HurriedAction, (_, seconds, __) =>
                ModToast.Show(string.Format(Translations.Text(
                    "Les morts s'impatientent : -{0} s",
                    "The dead grow impatient: -{0} s"), seconds), 3f));
            ActionRequests.Register(RefusedAction, (actor, _, __) =>
            {
                if (actor != null && actor == PlayerController.Local)
                    ModToast.Show(Translations.Text(
                        "L'événement ne répond pas à ton appel.",
                        "The event doesn't answer your call."), 3f);
            });

            DeadHooks.PublishHud(() => Enabled);
            AfterlifeHooks.Publish(p => State != null && p != null ? State.Points(p.Index) : 0,
                (p, cost) =>
                {
                    var s = State;
                    // A negative cost is refused, so this spend hook can never add points. Only
                    // the state authority may change points.
                    if (s == null || !s.Object.HasStateAuthority || p == null || !p.IsDead || cost < 0 || s.Points(p.Index) < cost) return false;
                    s.SetPoints(p.Index, s.Points(p.Index) - cost); return true;
                }, (p, points) =>
                {
                    var s = State;
                    if (s != null && s.Object.HasStateAuthority && p != null)
                        s.SetPoints(p.Index, Mathf.Min(MaxPoints, s.Points(p.Index) + points));
                }, () => _book != null ? _book.SelectedPlayer : null);
            // Movement lifts and harvest scaling apply wherever the rules run; the
            // spending itself stays with the state authority.
            MovementRules.Before(MovementPriority, Name, ctx =>
            {
                var s = State;
                if (!Enabled || s == null || s.Runner == null || ctx.Player == null) return;
                float t = s.Runner.SimulationTime;
                // Both factors apply when both timers run: 1.25 × 0.8 = 1.0, so a blessing and a
                // curse cancel out.
                if (s.SwiftUntil(ctx.Player.Index) > t) ctx.Speed *= SwiftFactor;
                if (s.SlowUntil(ctx.Player.Index) > t) ctx.Speed *= SlowFactor;
            });
            LootRules.Before(LootPriority, Name, ctx =>
            {
                var s = State;
                if (Enabled && s != null && s.HarvestPercent != 0 && ctx.Score > 0)
                    ctx.Score = Mathf.Max(1, Mathf.RoundToInt(ctx.Score * (100 + s.HarvestPercent) / 100f));
            });

            // Meeting: the dead cash in their points. Round start: clear the points
            // and close the book.
            GameStateRules.AfterEnter(GameState.EGameState.Meeting, StatePriority, Name, ctx => { if (ctx.IsServer) OnMeeting(); });
            GameStateRules.AfterEnter(GameState.EGameState.Loading, StatePriority, Name, ctx =>
            {
                if (ctx.IsServer) ClearAll();
                // The book closes on every client, not just the server, when a round loads.
                if (_book != null) _book.Close();
            });

            _book = gameObject.AddComponent<AfterlifeBook>();
            RegisterAdmin();

            Logger.LogInfo(Name + " " + Version + " chargé.");
        }

        /// <summary>Request an action of the book on the authority: the authority
        /// checks, pays the influence if the action went through, and echoes it back.</summary>
        internal static void Request(int act, int argument)
            => ActionRequests.Request(ActAction, PlayerController.Local,
                act | (argument << 8), default);

        void Update()
        {
            var local = PlayerController.Local;
            var s = State;
            if (!Enabled || s == null) return;
            // Death grants are decided only by the authority, checked every frame.
            if (s.Object.HasStateAuthority) GrantOnDeath(s);
            bool dead = local != null && local.Object != null && local.Object.IsValid && local.IsDead && InGame();

            if (!dead) { _book.Close(); return; }
            // The key opens the book only when no other panel holds the cursor, but it can always
            // close an open book.
            if (Input.GetKeyDown(_key.Value)
                && (_book.IsOpen || !CursorControl.AnyPanelOpen)) _book.Toggle();
            else if (_book.IsOpen && Input.GetKeyDown(KeyCode.Escape)) _book.Close();

            // The voice hint: whether the living are heard, and the key to toggle it.
            string voice = !DeadHooks.HasVoice ? ""
                : " · " + Translations.Text("Vivants ", "Living ") + (DeadHooks.HearLiving
                    ? Translations.Text("audibles", "audible") : Translations.Text("coupés", "muted")) + " [" + DeadHooks.VoiceKey + "]";
            AbilityHud.Show("A", Translations.Text("Au-delà", "Afterlife"),
                "[" + KeyName + "] " + Translations.Text("Livre", "Book") + voice, new Color(0.72f, 0.62f, 0.95f), s.Points(local.Index) / (float)MaxPoints,
                s.Points(local.Index).ToString(), AbilityHud.Placement.BottomLeft);
        }

        static bool InGame() =>
            GameManager.LocalGameState == GameState.EGameState.Play || GameManager.LocalGameState == GameState.EGameState.Meeting;

        static void GrantOnDeath(AfterlifeState s)
        {
            // One grant per death (up to the configured maximum), once the player
            // lookup is ready.
            if (!InGame() || !PlayerLookup.Ready) return;
            PlayerRegistry.ForEach(p =>
            {
                // Only indexes 0..31 are tracked. A player outside that range never receives death
                // or meeting points.
                if (p == null || !p.IsDead || p.Index < 0 || p.Index >= Granted.Length || Granted[p.Index]) return;
                Granted[p.Index] = true;
                // Points already above the death grant are kept. With a start of 2 and a max of 5,
                // a new death at 0 points gets 2, while one at 4 keeps 4.
                s.SetPoints(p.Index, Mathf.Min(MaxPoints, Mathf.Max(s.Points(p.Index), _start.Value)));
            });
        }

        /// <summary>at the meeting's start: the harvest set for the next cycle takes
        /// effect, the once-per-cycle spends reset, and every dead player gets the
        /// meeting's points</summary>
        static void OnMeeting()
        {
            var s = State;
            if (s == null) return;
            // A harvest bought during play only takes effect after the next meeting, for the whole
            // following cycle.
            s.HarvestPercent = s.NextHarvest;
            s.NextHarvest = 0;
            s.EventSpent = 0;
            s.DoorsSpent = 0;

            // the shortening vote: one use per dead player and meeting
            for (int i = 0; i < AfterlifeState.MaxPlayers; i++)
            {
                s.SetHurried(i, false);
                // Meeting points go only to players whose death grant has been recorded this
                // round.
                if (Granted[i]) s.SetPoints(i, Mathf.Min(MaxPoints, s.Points(i) + _perMeeting.Value));
            }
        }

        static void ClearAll()
        {
            // The death grants are cleared even when no state exists yet, so a new round never
            // inherits them.
            Array.Clear(Granted, 0, Granted.Length);

            var s = State;
            if (s == null) return;
            s.HarvestPercent = 0;
            s.NextHarvest = 0;
            s.EventSpent = 0;
            s.DoorsSpent = 0;
            for (int i = 0; i < AfterlifeState.MaxPlayers; i++)
            {
                s.SetPoints(i, 0);
                s.SetHurried(i, false);
                // A time of 0 is already past, so these players start the round with no blessing
                // or curse.
                s.SetSwiftUntil(i, 0f);
                s.SetSlowUntil(i, 0f);
            }
        }

        /// <summary>server handler of every authority action of the book: the
        /// actor is the sender's avatar; it must be dead and hold the action's
        /// price, and only when the action went through is the price taken.</summary>
        static void ServerAct(PlayerController actor, int act, int argument)
        {
            var s = State;
            if (!Enabled || s == null || !s.Object.HasStateAuthority || actor == null || !actor.IsDead || !InGame()) return;
            // Hurry and event are routed before the play-only check: hurry runs during the
            // meeting, and the event does its own checks and refusal echo.
            if (act == ActHurry) { Hurry(s, actor); return; }
            if (act == ActEvent) { TriggerEvent(s, actor, argument); return; }
            int cost = Cost(act);
            // spending only works during play, not during the meeting
            if (GameManager.LocalGameState != GameState.EGameState.Play
                || s.Points(actor.Index) < cost || !Apply(s, act, argument)) return;
            s.SetPoints(actor.Index, s.Points(actor.Index) - cost);
            // Achievements and the log count only actions that were paid for.
            Achievements.ReportTo(actor, "inc", "afterlife_powers", 1L);
            Log.Info("[Afterlife] " + actor.PlayerData.Username + " : action " + act + ".");
        }

        /// <summary>the dead shortens the meeting: a fixed step per vote, one free use
        /// per dead player and meeting, only during the meeting</summary>
        static void Hurry(AfterlifeState s, PlayerController actor)
        {
            if (GameManager.LocalGameState != GameState.EGameState.Meeting
                || s.Hurried(actor.Index) || GameManager.Instance == null) return;
            // The vote is marked as used only after the timer was really cut, so a refused vote
            // can be cast again.
            if (!ShortenMeeting(s, actor)) return;
            s.SetHurried(actor.Index, true);
            Achievements.ReportTo(actor, "inc", "afterlife_hurries", 1L);
        }

        /// <summary>the spend of the shorten vote: one step off when the meeting
        /// timer is really running and above the floor (so it never lands below,
        /// and a timer under the floor is not reset upward), plus the shared
        /// announcement. True when the timer was shortened.</summary>
        static bool ShortenMeeting(AfterlifeState s, PlayerController actor)
        {
            var gm = GameManager.Instance;
            // No value means the vote timer isn't running, and then the meeting is left alone.
            float? left = gm.VoteTimer.RemainingTime(s.Runner);
            float floorAt = Mathf.Max(0f, _hurryFloor.Value);
            if (!left.HasValue || left.Value <= floorAt) return false;
            // The step is at least 1 s, and the result never drops below the floor. With 40 s
            // left, a 10 s step and a 15 s floor, 30 s remain. With 20 s left, only 15 s remain.
            float newLeft = Mathf.Max(floorAt, left.Value - Mathf.Max(1f, _hurrySeconds.Value));
            gm.VoteTimer = TickTimer.CreateFromSeconds(s.Runner, newLeft);
            // The announcement shows the seconds actually removed, which is 5 in the 20 s case.
            ActionRequests.Broadcast(HurriedAction, actor, Mathf.RoundToInt(left.Value - newLeft));
            return true;
        }

        /// <summary>the server admin panel's Afterlife commands: grant points and
        /// force the book's actions on the selected player, without paying</summary>
        static void RegisterAdmin()
        {
            Func<bool> ready = () => State != null && State.Object.HasStateAuthority;
            AdminCommands.Register("Au-delà", "Joueur choisi : +1 point",
                () => AfterlifeHooks.Award(AdminCommands.Selected, 1), ready);
            AdminCommands.Register("Au-delà", "Joueur choisi : +5 points",
                () => AfterlifeHooks.Award(AdminCommands.Selected, 5), ready);
            AdminCommands.Register("Au-delà", "Joueur choisi : Élan",
                () => Force(ActSwift), ready);
            AdminCommands.Register("Au-delà", "Joueur choisi : Souffle",
                () => Force(ActStamina), ready);
            AdminCommands.Register("Au-delà", "Joueur choisi : Entrave",
                () => Force(ActSlow), ready);
            AdminCommands.Register("Au-delà", "Récolte du prochain cycle : +25 %",
                () => Force(ActHarvestUp), ready);
            AdminCommands.Register("Au-delà", "Récolte du prochain cycle : -25 %",
                () => Force(ActHarvestDown), ready);
            AdminCommands.Register("Au-delà", "Inverser les portes",
                () => { State.DoorsSpent = 0; Force(ActDoors); }, ready);
            AdminCommands.Register("Au-delà", "Retirer les potions",
                () => Force(ActPotions), ready);
            AdminCommands.Register("Au-delà", "Abréger le meeting",
                () => ShortenMeeting(State, AdminCommands.Selected),
                () => ready() && GameManager.LocalGameState == GameState.EGameState.Meeting);
            AdminCommands.Register("Au-delà", "Événement au hasard", delegate
            {
                var usable = Events().FindAll(EventAllowed);
                if (usable.Count > 0)
                    (usable[UnityEngine.Random.Range(0, usable.Count)]["trigger"] as Func<bool>)?.Invoke();
            }, ready);
        }

        /// <summary>local admin run of one action on the selected player (or none),
        /// without paying any point</summary>
        static void Force(int act)
        {
            var selected = AdminCommands.Selected;
            // With no selection the argument is -1, so only untargeted acts (harvest, doors,
            // potions) are meant to run.
            Apply(State, act, selected != null ? selected.Index : -1);
        }

        static void TriggerEvent(AfterlifeState s, PlayerController actor, int index)
        {
            var events = Events();
            int cost = _costEvent.Value;
            // `index` comes from the network: it must designate an allowed event,
            // at night during play, once per cycle, with enough points to pay.
            bool fired = GameManager.LocalGameState == GameState.EGameState.Play
                         && IsNight && s.EventSpent == 0 && s.Points(actor.Index) >= cost
                         && index >= 0 && index < events.Count && EventAllowed(events[index])
                         && events[index]["trigger"] is Func<bool> trigger && trigger();
            // The refusal is broadcast to everyone, and the receiver shows the toast only to the
            // requesting player.
            if (!fired) { ActionRequests.Broadcast(RefusedAction, actor, 0); return; }
            s.EventSpent = 1;  // once per cycle for all the dead, only after the
                               // event actually fired
            Achievements.ReportTo(actor, "inc", "afterlife_events", 1L);
            s.SetPoints(actor.Index, s.Points(actor.Index) - cost);
            Log.Info("[Afterlife] " + actor.PlayerData.Username + " déclenche : " + events[index]["id"] + ".");
        }

        /// <summary>re-draws the round's potion effects and re-applies them, by
        /// colour, to every potion lying in the world</summary>
        static bool RerollPotions()
        {
            var gm = GameManager.Instance;
            // Without potions in the round nothing is re-drawn, and the request is refused unpaid.
            if (gm == null || gm.PotionsCount <= 0) return false;

            // The hand-out to the Alchemist is held back during the re-draw (see the
            // hook in Awake).
            _rerolling = true;
            try { gm.GenerateEffects(); }
            finally { _rerolling = false; }

            int changed = 0;
            foreach (Potion p in UnityEngine.Object.FindObjectsOfType<Potion>())
            {
                int colorIndex = p.ColorIndex;
                // A colour with no entry in the new effect list keeps its old effect.
                if (colorIndex < 0 || colorIndex >= gm._potionEffects.Count) continue;
                // Potions with a running timer or animation are left as they are.
                if (p.TriggerTimer.IsRunning || p.AnimationTimer.IsRunning) continue;
                // The potion keeps its colour index and takes the new effect drawn for that
                // colour.
                p.Init(colorIndex, EffectManager.GetEffectIndex(gm._potionEffects[colorIndex]));
                changed++;
            }
            Log.Info("[Afterlife] Potions retirées : " + changed + " potion(s) changée(s).");
            return true;
        }

        /// <summary>applies an authority action, on a player index where it has a
        /// target: the timed effects last the configured duration</summary>
        static bool Apply(AfterlifeState s, int act, int argument)
        {
            if (act == ActPotions) return RerollPotions();
            if (act == ActDoors)
            {
                // One door flip per cycle for all the dead. The meeting resets DoorsSpent.
                if (s.DoorsSpent != 0) return false;
                // The flag is set before any door moves, so a second request in the same cycle is
                // refused.
                s.DoorsSpent = 1;
                foreach (Door door in UnityEngine.Object.FindObjectsOfType<Door>())
                    door.Rpc_Interact(PlayerRef.None);
                return true;
            }
            if (act == ActHarvestUp || act == ActHarvestDown)
            {
                int proposal = s.NextHarvest + (act == ActHarvestUp ? HarvestStep : -HarvestStep);
                // The harvest moves in steps of 25 within -50..+50. From 50, another step up gives
                // 75 and is refused, so nothing is paid.
                if (Mathf.Abs(proposal) > HarvestLimit) return false;
                s.NextHarvest = proposal;
                return true;
            }
            // The argument is a player index from the network. A missing or dead target is refused
            // unpaid.
            var target = PlayerLookup.ByIndex(argument);
            if (target == null || target.IsDead) return false;
            // The duration is clamped to 5..120 s even if the config file holds other values. A
            // repeat cast restarts the timer from now rather than adding to it.
            float until = s.Runner.SimulationTime + Mathf.Clamp(_seconds.Value, 5f, 120f);
            if (act == ActSwift) s.SetSwiftUntil(target.Index, until);
            else if (act == ActSlow) s.SetSlowUntil(target.Index, until);
            else if (act == ActStamina)
            {
                float max = GameManager.Instance.MaxHunger;
                // The breath adds a share of the maximum and is capped there. With MaxHunger 100,
                // Hunger 90 and 20 %, the result is min(100, 110) = 100.
                target.Hunger = Mathf.Min(max, target.Hunger + max * Mathf.Clamp(_stamina.Value, 5f, 60f) / 100f);
            }
            else return false;
            return true;
        }
    }
}
