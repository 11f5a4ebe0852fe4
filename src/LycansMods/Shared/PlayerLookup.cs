namespace LycansMods.Shared
{
    /// <summary>Players by index, once the game's player registry exists.</summary>
    public static class PlayerLookup
    {
        public static bool Ready { get { return PlayerRegistry.Instance != null; } }

        /// <summary>Null when no player has that index (-1 included).</summary>
        public static PlayerController ByIndex(int index)
        {
            PlayerController found = null;
            if (Ready)
                PlayerRegistry.ForEach(p =>
                {
                    if (p != null && p.Index == index) found = p;
                });
            return found;
        }
    }
}
