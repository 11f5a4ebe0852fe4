using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>French on a French system, English otherwise.</summary>
    public static class Translations
    {
        public static bool IsFrench() { return Application.systemLanguage == SystemLanguage.French; }

        public static string Text(string fr, string en) { return IsFrench() ? fr : en; }
    }
}
