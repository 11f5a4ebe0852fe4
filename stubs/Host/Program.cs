// The start: a stand-in for the game with BepInEx. It sets up a match in the game stand-in,
// loads the plug-ins of BepInEx/plugins as BepInEx does, then runs a frame after each
// command typed on standard input (see README.md).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float FrameSeconds = 0.25f;

    public static void Main(string[] args)
    {
        string bepInEx = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        Start(Path.Combine(bepInEx, "config"), Path.Combine(bepInEx, "plugins"), args.Length > 0 ? args : new[] { "Ana", "Bob", "Cy", "Dan" });
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Console.Write(Run(line)); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
    }

    /// <summary>Loads the plug-ins with developer mode on in the shared config file (unless it
    /// says otherwise), then starts a match with these players, the first one local.</summary>
    public static void Start(string configPath, string pluginsPath, string[] names)
    {
        Paths.ConfigPath = configPath;
        Directory.CreateDirectory(configPath);
        string shared = Path.Combine(configPath, "mods.shared.cfg");
        if (!File.Exists(shared)) File.WriteAllText(shared, "[Développement]\nModeDeveloppeur = true\n");
        // Only dlls directly in the plugins folder are loaded, and each plug-in gets its own
        // GameObject named after its type. BepInEx also searches subfolders and puts all plug-ins
        // on one manager object.
        foreach (string dll in Directory.GetFiles(pluginsPath, "*.dll"))
            foreach (Type type in Assembly.LoadFrom(dll).GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(new GameObject(type.Name), null);

        var runner = new NetworkRunner();
        PlayerRegistry.Instance = new PlayerRegistry();
        GameManager.LightingManager = new GameObject("Lighting").AddComponent<LightingManager>();
        for (int i = 0; i < names.Length; i++)
        {
            var p = new GameObject(names[i]).AddComponent<PlayerController>();
            p.Index = i;
            p.PlayerData = new PlayerData { Username = names[i] };
            p.Hunger = 50f;
            runner.Spawn(p.gameObject);
            PlayerRegistry.Instance.Players.Add(p);
        }
        PlayerController.Local = PlayerRegistry.Instance.Players[0];
        for (int i = 0; i < 3; i++)
        {
            var door = new GameObject("Door").AddComponent<Door>();
            door.IsOpen = i == 0;
            door.IsLocked = i == 2;
        }
        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.PotionsCount = 3;
        runner.Spawn(gm.gameObject);
        gm.GenerateEffects();
        for (int i = 0; i < gm.PotionsCount; i++)
            new GameObject("Potion").AddComponent<Potion>().Init(i, EffectManager.GetEffectIndex(gm._potionEffects[i]));
        gm.SetGameState(GameState.EGameState.Play);
        Frame.Step(FrameSeconds);
    }

    /// <summary>Runs one typed command, then a frame; returns what it prints.</summary>
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        var gm = GameManager.Instance;
        string output = "";
        switch (words[0])
        {
            case "state": gm.SetGameState(Enum.Parse<GameState.EGameState>(arg, true)); break;
            case "night": GameManager.LightingManager.IsNight = arg == "on"; break;
            case "die": Player(arg).IsDead = true; break;
            case "key": Frame.Step(FrameSeconds, Enum.Parse<KeyCode>(arg, true)); return "";
            case "wait":
                for (int i = (int)Math.Round(float.Parse(arg) / FrameSeconds); i > 0; i--) Frame.Step(FrameSeconds);
                return "";
            case "click":
                var button = Shown().OfType<Button>().FirstOrDefault(b => b.interactable && Label(b).Contains(arg));
                if (button == null) return "no usable button holds \"" + arg + "\"\n";
                button.onClick.Invoke();
                break;
            case "screen": output = Screen(); break;
            case "player":
                var p = Player(arg);
                output = p.PlayerData.Username + ": " + (p.IsDead ? "dead" : "alive") + ", hunger " + p.Hunger
                    + ", speed " + p.GetMovementSpeed() + "\n";
                break;
            case "loot":
                string[] loot = arg.Split(' ');
                output = "counted " + Player(loot[0]).CollectLoot(int.Parse(loot[1])) + "\n";
                break;
            case "world":
                float? left = gm.VoteTimer.RemainingTime(gm.Runner);
                output = "doors: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Door>()
                             .Select(d => d.IsLocked ? "locked" : d.IsOpen ? "open" : "closed")) + "\n"
                         + "potions: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Potion>()
                             .Select(o => "colour " + o.ColorIndex + " " + EffectManager.Effects[o.EffectIndex])) + "\n"
                         + "effects drawn: " + string.Join(", ", gm._potionEffects) + "\n"
                         + "vote: " + (left.HasValue ? left.Value.ToString("0") + " s left" : "not running") + "\n"
                         + "alchemist hand-outs: " + gm.AlchemistHandOuts + "\n";
                break;
            default: return "unknown command: " + line + "\n";
        }
        Frame.Step(FrameSeconds);
        return output;
    }

    static PlayerController Player(string index) => PlayerRegistry.Instance.Players[int.Parse(index)];

    static string Label(Button b) => b.GetComponentInChildren<TMP_Text>().text;

    /// <summary>What shows: each open canvas, the topmost first, its buttons, texts and bars in order.</summary>
    static System.Collections.Generic.IEnumerable<Component> Shown()
    {
        foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>().OrderByDescending(c => c.sortingOrder))
        {
            var shown = Under(canvas.transform).ToList();
            if (shown.Count == 0) continue;
            yield return canvas;
            foreach (Component c in shown) yield return c;
        }
    }

    static System.Collections.Generic.IEnumerable<Component> Under(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject go = t.GetChild(i).gameObject;
            if (!go.activeSelf) continue;
            Component shown = (Component)go.GetComponent<Button>() ?? go.GetComponent<TMP_Text>();
            Image image = go.GetComponent<Image>();
            if (shown != null) yield return shown;
            else if (image != null && image.type == Image.Type.Filled) yield return image;
            if (!(shown is Button))
                foreach (Component c in Under(go.transform)) yield return c;
        }
    }

    static string Screen()
    {
        var text = new StringBuilder();
        foreach (Component c in Shown())
        {
            if (c is Canvas) text.AppendLine("== " + c.gameObject.name);
            else if (c is Button b) text.AppendLine("  [" + Label(b) + "]" + (b.interactable ? "" : " (off)"));
            else if (c is TMP_Text t && !string.IsNullOrEmpty(t.text)) text.AppendLine("  " + t.text);
            else if (c is Image i) text.AppendLine("  bar " + Mathf.RoundToInt(i.fillAmount * 100f) + " %");
        }
        return text.AppendLine("cursor: " + (Cursor.visible ? "shown" : "hidden")).ToString();
    }
}
