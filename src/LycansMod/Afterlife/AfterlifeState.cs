/*
 * Keeps per-ghost and shared afterlife values as raw words in a Fusion networked block, addressed
 * by player index and field offset. Each accessor computes a word offset and reads or writes it
 * through NetworkedWeaving at the behaviour's Ptr. The per-player blocks fill words 0 to 127, and
 * four shared counters follow them. Ints and floats share one word array, so each field is read
 * with the same type it is written with.
 */
using Fusion;
using LycansMods.Shared;

namespace LycansMod.Afterlife
{
    // Per-ghost state, owned by the authority and replicated to all.
    // Words: 0 points, 1 hurried(0/1), 2 swift-until, 3 slow-until,
    //        128 harvest%, 129 event-uses, 130 door-uses, 131 next harvest.
    [NetworkBehaviourWeaved(132)]
    public sealed class AfterlifeState : NetworkBehaviour
    {
        public const int MaxPlayers = 32;
        public const int WordsPerPlayer = 4;
        /// <summary>
        /// The shared counters start right after the last player's block (32 × 4 = 128), so
        /// changing MaxPlayers or WordsPerPlayer moves them and needs a matching change to the
        /// weaved count of 132.
        /// </summary>
        private const int HarvestWord = MaxPlayers * WordsPerPlayer;
        private const int EventWord = HarvestWord + 1;
        private const int DoorsWord = HarvestWord + 2;
        private const int NextHarvestWord = HarvestWord + 3;

        /// <summary>
        /// Example: player 5, field 2 (swift-until) maps to word 5 × 4 + 2 = 22.
        /// </summary>
        private static int Word(int index, int field) { return index * WordsPerPlayer + field; }

        /// <summary>
        /// With an out-of-range index, getters return 0, 0f or false and setters do nothing, so a
        /// bad index raises no error.
        /// </summary>
        private static bool Valid(int index) { return index >= 0 && index < MaxPlayers; }

        public unsafe int Points(int index)
        {
            if (!Valid(index)) { return 0; }
            return NetworkedWeaving.GetInt(Ptr, Word(index, 0));
        }
        public unsafe void SetPoints(int index, int value)
        {
            if (Valid(index)) { NetworkedWeaving.SetInt(Ptr, Word(index, 0), value); }
        }

        public unsafe float SwiftUntil(int index)
        {
            if (!Valid(index)) { return 0f; }
            return NetworkedWeaving.GetFloat(Ptr, Word(index, 2));
        }
        public unsafe void SetSwiftUntil(int index, float value)
        {
            if (Valid(index)) { NetworkedWeaving.SetFloat(Ptr, Word(index, 2), value); }
        }

        public unsafe float SlowUntil(int index)
        {
            if (!Valid(index)) { return 0f; }
            return NetworkedWeaving.GetFloat(Ptr, Word(index, 3));
        }
        public unsafe void SetSlowUntil(int index, float value)
        {
            if (Valid(index)) { NetworkedWeaving.SetFloat(Ptr, Word(index, 3), value); }
        }

        public unsafe bool Hurried(int index)
        {
            // Any nonzero stored int reads as true, though the setter only writes 0 or 1.
            return Valid(index) && NetworkedWeaving.GetInt(Ptr, Word(index, 1)) != 0;
        }
        public unsafe void SetHurried(int index, bool value)
        {
            if (Valid(index)) { NetworkedWeaving.SetInt(Ptr, Word(index, 1), value ? 1 : 0); }
        }

        /// <summary>
        /// The shared properties use fixed offsets, so they need no index check.
        /// </summary>
        public unsafe int NextHarvest
        {
            get { return NetworkedWeaving.GetInt(Ptr, NextHarvestWord); }
            set { NetworkedWeaving.SetInt(Ptr, NextHarvestWord, value); }
        }
        public unsafe int EventSpent
        {
            get { return NetworkedWeaving.GetInt(Ptr, EventWord); }
            set { NetworkedWeaving.SetInt(Ptr, EventWord, value); }
        }
        public unsafe int DoorsSpent
        {
            get { return NetworkedWeaving.GetInt(Ptr, DoorsWord); }
            set { NetworkedWeaving.SetInt(Ptr, DoorsWord, value); }
        }
        public unsafe int HarvestPercent
        {
            get { return NetworkedWeaving.GetInt(Ptr, HarvestWord); }
            set { NetworkedWeaving.SetInt(Ptr, HarvestWord, value); }
        }
    }
}
