using System.Collections;

namespace LycansMods.Shared
{
    /// <summary>Night events that mods add: Hashtable records with "id", "fr", "en",
    /// "allowed" (Func&lt;bool&gt;) and "trigger" (Func&lt;bool&gt;, true when it fired).</summary>
    public static class EventHooks
    {
        static readonly ArrayList Events = new ArrayList();

        public static IList All() { return Events; }
    }
}
