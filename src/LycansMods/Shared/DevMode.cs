using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace LycansMods.Shared
{
    /// <summary>Mods still in test run only in developer mode, a setting of the config file
    /// that these mods share, off by default.</summary>
    public static class DevMode
    {
        static ConfigEntry<bool> _enabled;

        public static bool Guard(BaseUnityPlugin plugin, string name, string status)
        {
            if (_enabled == null)
                _enabled = new ConfigFile(Path.Combine(Paths.ConfigPath, "mods.shared.cfg"))
                    .Bind("Développement", "ModeDeveloppeur", false, "Charge aussi les mods encore en test.");
            if (status != "test" || _enabled.Value) return true;
            plugin.Logger.LogInfo(name + " : mod en test, ignoré hors du mode développeur.");
            return false;
        }
    }
}
