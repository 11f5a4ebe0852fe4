using System;
using System.Collections.Generic;
using Fusion;

namespace LycansMods.Shared
{
    /// <summary>Named requests between machines, through an RPC of this component on the
    /// carrier: Request goes from a client to the state authority, Broadcast from the
    /// authority to every client. The handler gets the actor, a value and an extra text.</summary>
    public sealed class ActionRequests : NetworkBehaviour
    {
        static readonly Dictionary<string, Action<PlayerController, int, string>> Handlers =
            new Dictionary<string, Action<PlayerController, int, string>>();

        public static void Register(string name, Action<PlayerController, int, string> handler)
        {
            Handlers[name] = handler;
        }

        public static void Request(string name, PlayerController actor, int value, string extra)
        {
            Relay()?.Rpc_Request(name, actor != null ? actor.Index : -1, value, extra);
        }

        public static void Broadcast(string name, PlayerController actor, int value)
        {
            Relay()?.Rpc_Broadcast(name, actor != null ? actor.Index : -1, value, null);
        }

        static ActionRequests Relay() { return ModNetworkHub.Carrier?.GetComponent<ActionRequests>(); }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        void Rpc_Request(string name, int actor, int value, string extra) { Receive(name, actor, value, extra); }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        void Rpc_Broadcast(string name, int actor, int value, string extra) { Receive(name, actor, value, extra); }

        static void Receive(string name, int actor, int value, string extra)
        {
            Action<PlayerController, int, string> handler;
            if (Handlers.TryGetValue(name, out handler)) handler(PlayerLookup.ByIndex(actor), value, extra);
        }
    }
}
