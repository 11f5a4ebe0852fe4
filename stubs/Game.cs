// Stand-in for the game's own classes: they hold the match's state, and the methods that the
// mods hook (match start, state change, speed, loot, the Alchemist's hand-out) run through On.*.
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class GameState
{
    public enum EGameState { Loading, Play, Meeting }
}

public class GameManager : NetworkBehaviour
{
    public static GameManager Instance;
    public static GameState.EGameState LocalGameState;
    public static LightingManager LightingManager;

    public TickTimer VoteTimer;
    public int PotionsCount;
    public List<string> _potionEffects = new List<string>();
    public float MaxHunger = 100f;
    public GameUI gameUI;
    /// <summary>How many times the Alchemist was handed potions.</summary>
    public int AlchemistHandOuts;

    public override void Spawned() => On.GameManager.CallSpawned(this, self => Instance = self);

    /// <summary>The state change, as every machine sees it; a meeting starts its vote timer.</summary>
    public void SetGameState(GameState.EGameState state) => On.GameManager.CallSetGameState(this, state, (self, s) =>
    {
        LocalGameState = s;
        if (s == GameState.EGameState.Meeting) self.VoteTimer = TickTimer.CreateFromSeconds(self.Runner, 60f);
    });

    /// <summary>Draws an effect for each potion colour, then hands potions to the Alchemist.</summary>
    public void GenerateEffects()
    {
        _potionEffects.Clear();
        for (int i = 0; i < PotionsCount; i++)
            _potionEffects.Add(EffectManager.Effects[UnityEngine.Random.Range(0, EffectManager.Effects.Length)]);
        GiveAlchemistPotions();
    }

    public void GiveAlchemistPotions() => On.GameManager.CallGiveAlchemistPotions(this, self => self.AlchemistHandOuts++);
}

public class LightingManager : MonoBehaviour
{
    public bool IsNight;
}

public struct PlayerData
{
    public string Username;
}

public class PlayerController : NetworkBehaviour
{
    public static PlayerController Local;
    public int Index;
    public bool IsDead;
    public float Hunger;
    public PlayerData PlayerData;
    /// <summary>The loot score this player has collected.</summary>
    public int Score;

    public float GetMovementSpeed() => On.PlayerController.CallGetMovementSpeed(this, self => 5f);

    /// <summary>Collects loot of that score; returns the score counted.</summary>
    public int CollectLoot(int score) => On.PlayerController.CallCollectLoot(this, score, (self, s) => { self.Score += s; return s; });
}

public class PlayerRegistry
{
    public static PlayerRegistry Instance;
    public readonly List<PlayerController> Players = new List<PlayerController>();

    public static void ForEach(Action<PlayerController> action)
    {
        foreach (PlayerController p in Instance.Players) action(p);
    }
}

public class GameUI : MonoBehaviour
{
    public GameObject actionShortcut;
}

public class Potion : MonoBehaviour
{
    public int ColorIndex, EffectIndex;
    public TickTimer TriggerTimer, AnimationTimer;

    public void Init(int colorIndex, int effectIndex) { ColorIndex = colorIndex; EffectIndex = effectIndex; }
}

public class Door : MonoBehaviour
{
    public bool IsOpen, IsLocked;

    public void Rpc_Interact(PlayerRef player) { if (!IsLocked) IsOpen = !IsOpen; }
}

public static class EffectManager
{
    public static readonly string[] Effects = { "Speed", "Invisibility", "Poison", "Vision", "Strength", "Sleep" };
    public static int GetEffectIndex(string effect) => Array.IndexOf(EffectManager.Effects, effect);
}
