/*
 * Checks the order in which WorldText.Create picks a nameplate font: the game UI's action shortcut
 * font, else the TextMeshPro default, else any loaded font asset, else no plate at all. Each step
 * adds one more source and clears the static font field by reflection so the choice is made again.
 * The finally block restores the shared statics.
 */
using System.Reflection;
using LycansMods.Shared;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WorldTextTests
{
    [Fact]
    public void NameplateTakesTheGameUiFontElseTheDefaultElseAnyLoadedElseNothing()
    {
        FieldInfo cache = typeof(WorldText).GetField("_font", BindingFlags.NonPublic | BindingFlags.Static);
        GameManager game = GameManager.Instance;
        Transform head = new GameObject("Head").transform;
        try
        {
            GameManager.Instance = null;
            Assert.Null(Plate(head));
            // With no font found, nothing is attached to the head.
            Assert.Equal(0, head.childCount);

            TMP_FontAsset loaded = new TMP_FontAsset();
            Assert.Same(loaded, Plate(head).font);

            cache.SetValue(null, null);
            TMP_Settings.defaultFontAsset = new TMP_FontAsset();
            Assert.Same(TMP_Settings.defaultFontAsset, Plate(head).font);

            cache.SetValue(null, null);
            GameManager.Instance = new GameObject("GameManager").AddComponent<GameManager>();
            GameManager.Instance.gameUI = new GameObject("GameUI").AddComponent<GameUI>();
            GameManager.Instance.gameUI.actionShortcut = new GameObject("ActionShortcut");
            TMP_FontAsset ui = GameManager.Instance.gameUI.actionShortcut.AddComponent<TextMeshProUGUI>().font = new TMP_FontAsset();
            TextMeshPro plate = Plate(head);
            Assert.Same(ui, plate.font);
            Assert.Equal("Ana", plate.text);
            // The plate is added as the head's last child.
            Assert.Same(plate.transform, head.GetChild(head.childCount - 1));
        }
        finally
        {
            GameManager.Instance = game;
            TMP_Settings.defaultFontAsset = null;
            cache.SetValue(null, null);
        }
    }

    static TextMeshPro Plate(Transform head) => WorldText.Create(head, new Vector3(0f, 2f, 0f), 3f, new Color(1f, 1f, 1f), "Ana");
}
