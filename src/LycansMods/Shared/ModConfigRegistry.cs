/*
 * Gathers what the config panel shows. RegisterMod appends an Entry in call order and returns it,
 * so Chapter, Wiki, AddInt and AddFloat can be chained on it. Every setting is stored as a float
 * getter and setter with bounds, which lets the panel treat ints and floats alike.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>What the config panel lists: each mod with its on/off, its rules chapters and
    /// its settings within their bounds.</summary>
    public static class ModConfigRegistry
    {
        internal static readonly List<Entry> Mods = new List<Entry>();

        public static Entry RegisterMod(string name, Func<bool> get, Action<bool> set)
        {
            Entry entry = new Entry { Name = name, Get = get, Set = set };
            Mods.Add(entry);
            return entry;
        }

        public sealed class Entry
        {
            internal string Name;
            internal Func<bool> Get;
            internal Action<bool> Set;
            /// <summary>id, text, French and English wiki text</summary>
            internal readonly List<string[]> Chapters = new List<string[]>();
            internal readonly List<Setting> Settings = new List<Setting>();

            public Entry Chapter(string id, string text)
            {
                // The two wiki slots start empty; a later Wiki call fills them.
                Chapters.Add(new[] { id, text, "", "" });
                return this;
            }

            /// <summary>The wiki text of the last chapter.</summary>
            public Entry Wiki(string fr, string en)
            {
                // Writes into the most recent chapter, so Wiki must follow a Chapter call; with no
                // chapter the index is -1 and the list throws ArgumentOutOfRangeException.
                Chapters[Chapters.Count - 1][2] = fr;
                Chapters[Chapters.Count - 1][3] = en;
                return this;
            }

            public Entry AddInt(string label, Func<int> get, Action<int> set, int min, int max)
            {
                // Wraps an int setting as a float one: Get widens the value, and Set rounds with
                // Math.Round, which rounds halves to even (2.5 becomes 2) before calling set.
                Settings.Add(new Setting { Label = label, Get = () => get(), Set = v => set((int)Math.Round(v)), Min = min, Max = max });
                return this;
            }

            public Entry AddFloat(string label, Func<float> get, Action<float> set, float min, float max)
            {
                Settings.Add(new Setting { Label = label, Get = get, Set = set, Min = min, Max = max });
                return this;
            }
        }

        internal sealed class Setting
        {
            internal string Label;
            internal Func<float> Get;
            internal Action<float> Set;
            /// <summary>
            /// Inclusive bounds, used by the panel's Mathf.Clamp.
            /// </summary>
            internal float Min, Max;
        }
    }
}
