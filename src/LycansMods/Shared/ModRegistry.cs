using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>The loaded mods, by id, with their tags.</summary>
    public static class ModRegistry
    {
        static readonly Dictionary<string, string[]> Mods = new Dictionary<string, string[]>();

        public static void Register(string guid, params string[] tags) { Mods[guid] = tags; }
    }
}
