using System;

namespace LycansMods.Shared
{
    /// <summary>Rules on the score of the loot a player collects, before the game counts it.</summary>
    public static class LootRules
    {
        public sealed class Context
        {
            public int Score;
        }

        static readonly RuleList<Context> Rules = new RuleList<Context>();

        static LootRules()
        {
            On.PlayerController.CollectLoot += (orig, self, score) =>
            {
                Context ctx = new Context { Score = score };
                Rules.Run(ctx);
                return orig(self, ctx.Score);
            };
        }

        public static void Before(int priority, string name, Action<Context> rule) { Rules.Add(priority, name, rule); }
    }
}
