// Stand-in for MonoMod's generated hooks (namespace On): each hooked game method runs through
// the hooks added to its event, each wrapping the ones before it, around the game's own body.
using System;

namespace On
{
    internal static class HookChain
    {
        internal static O Wrap<H, O>(H hooks, O orig, Func<H, O, O> wrap) where H : Delegate
        {
            if (hooks != null)
                foreach (H hook in hooks.GetInvocationList()) orig = wrap(hook, orig);
            return orig;
        }
    }

    public static class GameManager
    {
        public delegate void orig_Spawned(global::GameManager self);
        public delegate void hook_Spawned(orig_Spawned orig, global::GameManager self);
        public static event hook_Spawned Spawned;
        /// <summary>
        /// Hooks here run only when something calls CallSpawned; MonoMod applies them through a
        /// detour, so every call to the game's own GameManager.Spawned runs them.
        /// </summary>
        internal static void CallSpawned(global::GameManager self, orig_Spawned orig) =>
            HookChain.Wrap(Spawned, orig, (h, o) => s => h(o, s))(self);

        public delegate void orig_SetGameState(global::GameManager self, global::GameState.EGameState state);
        public delegate void hook_SetGameState(orig_SetGameState orig, global::GameManager self, global::GameState.EGameState state);
        public static event hook_SetGameState SetGameState;
        internal static void CallSetGameState(global::GameManager self, global::GameState.EGameState state, orig_SetGameState orig) =>
            HookChain.Wrap(SetGameState, orig, (h, o) => (s, st) => h(o, s, st))(self, state);

        public delegate void orig_GiveAlchemistPotions(global::GameManager self);
        public delegate void hook_GiveAlchemistPotions(orig_GiveAlchemistPotions orig, global::GameManager self);
        public static event hook_GiveAlchemistPotions GiveAlchemistPotions;
        internal static void CallGiveAlchemistPotions(global::GameManager self, orig_GiveAlchemistPotions orig) =>
            HookChain.Wrap(GiveAlchemistPotions, orig, (h, o) => s => h(o, s))(self);
    }

    public static class PlayerController
    {
        public delegate float orig_GetMovementSpeed(global::PlayerController self);
        public delegate float hook_GetMovementSpeed(orig_GetMovementSpeed orig, global::PlayerController self);
        public static event hook_GetMovementSpeed GetMovementSpeed;
        internal static float CallGetMovementSpeed(global::PlayerController self, orig_GetMovementSpeed orig) =>
            HookChain.Wrap(GetMovementSpeed, orig, (h, o) => s => h(o, s))(self);

        public delegate int orig_CollectLoot(global::PlayerController self, int score);
        public delegate int hook_CollectLoot(orig_CollectLoot orig, global::PlayerController self, int score);
        public static event hook_CollectLoot CollectLoot;
        internal static int CallCollectLoot(global::PlayerController self, int score, orig_CollectLoot orig) =>
            HookChain.Wrap(CollectLoot, orig, (h, o) => (s, sc) => h(o, s, sc))(self, score);
    }
}
