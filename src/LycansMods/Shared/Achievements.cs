using Fusion;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>Players' stats: the authority reports to a player's client, which applies the
    /// report to its own stat, kept in PlayerPrefs ("inc" adds, any other op sets).</summary>
    public sealed class Achievements : NetworkBehaviour
    {
        public static void ReportTo(PlayerController player, string op, string id, long amount)
        {
            Achievements relay = ModNetworkHub.Carrier?.GetComponent<Achievements>();
            if (relay != null && player != null) relay.Rpc_Report(player.Index, op, id, (int)amount);
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        void Rpc_Report(int player, string op, string id, int amount)
        {
            // Only that player's own client keeps the stat.
            PlayerController local = PlayerController.Local;
            if (local == null || local.Index != player) return;
            string key = "stat." + id;
            PlayerPrefs.SetInt(key, op == "inc" ? PlayerPrefs.GetInt(key, 0) + amount : amount);
            Log.Info("[Achievements] " + id + " = " + PlayerPrefs.GetInt(key, 0));
        }
    }
}
