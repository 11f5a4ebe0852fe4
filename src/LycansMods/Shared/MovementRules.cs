/*
 * Lets mods change a player's movement speed. It hooks PlayerController.GetMovementSpeed, puts the
 * game's value into a Context, runs the rules added through Before in RuleList order, and returns
 * the final Speed.
 */
using System;

namespace LycansMods.Shared
{
    /// <summary>Rules on a player's movement speed, where the game computes it.</summary>
    public static class MovementRules
    {
        public sealed class Context
        {
            public PlayerController Player;
            public float Speed;
        }

        static readonly RuleList<Context> Rules = new RuleList<Context>();

        /// <summary>
        /// A static constructor runs once, before the class is first used, so the hook exists as
        /// soon as any mod calls Before.
        /// </summary>
        static MovementRules()
        {
            On.PlayerController.GetMovementSpeed += (orig, self) =>
            {
                Context ctx = new Context { Player = self, Speed = orig(self) };
                Rules.Run(ctx);
                return ctx.Speed;
            };
        }

        public static void Before(int priority, string name, Action<Context> rule) { Rules.Add(priority, name, rule); }
    }
}
