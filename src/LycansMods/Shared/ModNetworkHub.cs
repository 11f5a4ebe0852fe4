using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>One network object for all the mods: the state authority spawns it when a match
    /// starts, carrying every registered component. Null before.</summary>
    public static class ModNetworkHub
    {
        static readonly Dictionary<Type, Action<GameObject>> Components = new Dictionary<Type, Action<GameObject>>();

        static ModNetworkHub()
        {
            // The library's own RPCs travel on the carrier too.
            Register<ActionRequests>();
            Register<Achievements>();
            On.GameManager.Spawned += (orig, self) =>
            {
                orig(self);
                if (!self.Object.HasStateAuthority) return;
                GameObject carrier = new GameObject("ModNetworkCarrier");
                foreach (Action<GameObject> add in Components.Values) add(carrier);
                Carrier = self.Runner.Spawn(carrier);
            };
        }

        public static NetworkObject Carrier { get; private set; }

        public static void Register<T>() where T : NetworkBehaviour, new()
        {
            Components[typeof(T)] = go => go.AddComponent<T>();
        }
    }
}
