// Stand-in for BepInEx: the plug-in attribute, the plug-in base with its config file and log,
// a real .cfg file (read when a setting is bound, written when one is bound or set), and a
// log source that writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>The config folder, set by the host.</summary>
        public static string ConfigPath;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        readonly string _path;

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (line.Contains("=") && !line.StartsWith("#"))
                    _read[section + "." + line.Split('=')[0].Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            // Unlike BepInEx, binding the same section and key twice here adds a second entry
            // rather than returning the first. A value that cannot be parsed throws here, where
            // BepInEx logs a warning and keeps the default.
            if (_read.TryGetValue(section + "." + key, out string raw))
                value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), raw)
                    : (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
            var entry = new ConfigEntry<T>(this, section, key, description, value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var text = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                text.Add("[" + section.Key + "]");
                foreach (ConfigEntryBase e in section)
                    text.AddRange(new[] { "", "## " + e.Description, e.Key + " = " + e.Text });
                text.Add("");
            }
            File.WriteAllLines(_path, text);
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile _file;
        T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            _value = value;
        }

        public T Value
        {
            get => _value;
            // Saves on every set, as BepInEx does by default, but this stub raises no
            // SettingChanged event.
            set { _value = value; _file.Save(); }
        }

        internal override string Text => Convert.ToString(_value, CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string _name;
        public ManualLogSource(string name) { _name = name; }
        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }
        void Write(string level, object data) { Console.WriteLine("[" + level + ":" + _name + "] " + data); }
    }
}
