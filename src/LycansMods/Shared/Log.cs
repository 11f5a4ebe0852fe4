using BepInEx.Logging;

namespace LycansMods.Shared
{
    /// <summary>The mods' log: it writes through the BepInEx log that the first mod hands over.</summary>
    public static class Log
    {
        static ManualLogSource _source;

        public static void Use(ManualLogSource source)
        {
            if (_source == null) _source = source;
        }

        public static void Info(string message) { _source?.LogInfo(message); }
        public static void Warning(string message) { _source?.LogWarning(message); }
        public static void Error(string message) { _source?.LogError(message); }
    }
}
