using System;

namespace LycansMods.Shared
{
    /// <summary>What mods for the dead share: the Afterlife publishes whether its HUD shows, a
    /// voice mod publishes whether the dead hear the living, how to toggle it and its key.</summary>
    public static class DeadHooks
    {
        static Func<bool> _hud, _hearLiving;
        static Action _toggleVoice;

        public static void PublishHud(Func<bool> visible) { _hud = visible; }

        public static bool HudVisible { get { return _hud != null && _hud(); } }

        public static void PublishVoice(Func<bool> hearLiving, Action toggle, string key)
        {
            _hearLiving = hearLiving;
            _toggleVoice = toggle;
            VoiceKey = key;
        }

        public static bool HasVoice { get { return _toggleVoice != null; } }
        public static bool HearLiving { get { return _hearLiving != null && _hearLiving(); } }
        public static string VoiceKey { get; private set; }

        public static void ToggleVoice() { _toggleVoice?.Invoke(); }
    }
}
