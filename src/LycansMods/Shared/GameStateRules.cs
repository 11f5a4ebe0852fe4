/*
 * Runs mods' rules on each machine after the game changes state, in priority-then-name order,
 * passing the new state and whether this machine holds state authority; AfterEnter filters a rule
 * to one state.
 */
using System;

namespace LycansMods.Shared
{
    /// <summary>Rules run on every machine once the game has entered a state; IsServer on the
    /// state authority.</summary>
    public static class GameStateRules
    {
        public sealed class Context
        {
            public GameState.EGameState State;
            public bool IsServer;
        }

        static readonly RuleList<Context> Rules = new RuleList<Context>();

        static GameStateRules()
        {
            On.GameManager.SetGameState += (orig, self, state) =>
            {
                // The original runs first, so rules already see LocalGameState and a meeting's
                // vote timer set.
                orig(self, state);
                Rules.Run(new Context { State = state, IsServer = self.Object.HasStateAuthority });
            };
        }

        public static void AfterEnter(GameState.EGameState state, int priority, string name, Action<Context> rule)
        {
            Rules.Add(priority, name, ctx => { if (ctx.State == state) rule(ctx); });
        }
    }
}
