using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>Rules that mods add to one of the game's computations, run by priority (then
    /// by name, so the order is the same on every machine).</summary>
    internal sealed class RuleList<T>
    {
        readonly List<Tuple<int, string, Action<T>>> _rules = new List<Tuple<int, string, Action<T>>>();

        public void Add(int priority, string name, Action<T> rule)
        {
            _rules.Add(Tuple.Create(priority, name, rule));
            _rules.Sort((a, b) => a.Item1 != b.Item1 ? a.Item1.CompareTo(b.Item1) : string.CompareOrdinal(a.Item2, b.Item2));
        }

        public void Run(T context)
        {
            foreach (Tuple<int, string, Action<T>> rule in _rules) rule.Item3(context);
        }
    }
}
