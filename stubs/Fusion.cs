// Stand-in for Fusion networking, in one process: the runner spawns objects with state
// authority (this process is the host), a behaviour's networked words are a plain block of
// memory sized by [NetworkBehaviourWeaved], and an RPC is a plain call.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Fusion
{
    public sealed class NetworkRunner
    {
        /// <summary>
        /// Plain unscaled seconds here; Fusion counts simulation time in ticks.
        /// </summary>
        public float SimulationTime => Time.unscaledTime;

        /// <summary>
        /// Unlike Fusion, which instantiates a copy of the prefab, this uses the given object
        /// itself and always gives it state authority.
        /// </summary>
        public NetworkObject Spawn(GameObject go)
        {
            NetworkObject o = go.GetComponent<NetworkObject>() ?? go.AddComponent<NetworkObject>();
            o.HasStateAuthority = o.IsValid = true;
            foreach (Component c in go.components.ToArray())
                if (c is NetworkBehaviour b) b.Attach(o, this);
            foreach (Component c in go.components.ToArray())
                (c as NetworkBehaviour)?.Spawned();
            return o;
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public bool HasStateAuthority { get; internal set; }
        public bool IsValid { get; internal set; }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject Object { get; private set; }
        public NetworkRunner Runner { get; private set; }
        public unsafe int* Ptr { get; private set; }

        internal unsafe void Attach(NetworkObject o, NetworkRunner runner)
        {
            Object = o;
            Runner = runner;
            int words = GetType().GetCustomAttribute<NetworkBehaviourWeavedAttribute>()?.WordCount ?? 0;
            Ptr = (int*)Marshal.AllocHGlobal(Math.Max(1, words) * sizeof(int));
            for (int i = 0; i < words; i++) Ptr[i] = 0;
        }

        public virtual void Spawned() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkBehaviourWeavedAttribute : Attribute
    {
        public NetworkBehaviourWeavedAttribute(int wordCount) { WordCount = wordCount; }
        public int WordCount { get; }
    }

    public static unsafe class NetworkedWeaving
    {
        public static int GetInt(int* ptr, int word) => ptr[word];
        public static void SetInt(int* ptr, int word, int value) { ptr[word] = value; }
        public static float GetFloat(int* ptr, int word) => *(float*)(ptr + word);
        public static void SetFloat(int* ptr, int word, float value) { *(float*)(ptr + word) = value; }
    }

    public struct TickTimer
    {
        float _end;

        public bool IsRunning { get; private set; }

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float seconds) =>
            new TickTimer { _end = runner.SimulationTime + seconds, IsRunning = true };

        public float? RemainingTime(NetworkRunner runner) =>
            IsRunning ? Math.Max(0f, _end - runner.SimulationTime) : (float?)null;
    }

    public struct PlayerRef
    {
        public static PlayerRef None => default;
    }

    public enum RpcSources { All, StateAuthority }

    public enum RpcTargets { All, StateAuthority }

    /// <summary>Marks an RPC; in one process the call runs as it is.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute(RpcSources sources, RpcTargets targets) { }
    }
}
