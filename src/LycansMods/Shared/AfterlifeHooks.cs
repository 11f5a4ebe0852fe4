using System;
using System.Collections;

namespace LycansMods.Shared
{
    /// <summary>The Afterlife's points and chosen player for other mods, and the book's
    /// sections and pages that they add: Hashtable records with "id", "fr", "en", "build"
    /// (Action&lt;Transform&gt;), "refresh" (Action), and for a section "order" (int) and
    /// "visible" (Func&lt;bool&gt;).</summary>
    public static class AfterlifeHooks
    {
        static readonly ArrayList PageList = new ArrayList();
        static readonly ArrayList SectionList = new ArrayList();
        static Func<PlayerController, int> _points;
        static Func<PlayerController, int, bool> _spend;
        static Action<PlayerController, int> _award;
        static Func<PlayerController> _selected;

        public static void Publish(Func<PlayerController, int> points, Func<PlayerController, int, bool> spend,
            Action<PlayerController, int> award, Func<PlayerController> selected)
        {
            _points = points;
            _spend = spend;
            _award = award;
            _selected = selected;
        }

        public static int Points(PlayerController player) { return _points != null ? _points(player) : 0; }

        /// <summary>True when the points were taken.</summary>
        public static bool Spend(PlayerController player, int cost) { return _spend != null && _spend(player, cost); }

        public static void Award(PlayerController player, int points) { _award?.Invoke(player, points); }

        public static PlayerController Selected { get { return _selected?.Invoke(); } }

        public static IList Pages() { return PageList; }

        public static IList Sections() { return SectionList; }
    }
}
