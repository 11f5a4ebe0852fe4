/*
 * Loads the plug-in inside the test process, the way the host does, with another mod's parts
 * already registered through the hook lists. These parts are two night events, two book sections
 * (one of them throws when built), a page, and a voice toggle whose callbacks bump counters in
 * Match. xUnit builds one Match for the whole class, so points, hooks, counters and PlayerPrefs
 * carry over from case to case. Each case therefore starts a new round through Fresh and resets
 * the flags it reads. Console output is captured in Log so that error lines can be checked.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using LycansMods.Shared;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The plug-in loaded in this process as the host loads it, beside the parts that
/// another mod adds through the hooks: two night events, two book sections, a page and a voice.</summary>
public sealed class Match
{
    public readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// These counters only rise: each one is bumped by a callback handed to the plug-in.
    /// </summary>
    public int Hunts, SectionRefreshes, PageRefreshes;
    public bool SecondVisible = true, HearLiving;

    public Match()
    {
        // Application.systemLanguage reads CurrentUICulture, so en-US makes the plug-in pick its
        // English texts.
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        Console.SetOut(Log);
        // The events are registered before Program.Start so the plug-in finds them when it loads.
        // Deaf's trigger returns false, which the book reports as an unanswered call.
        EventHooks.All().Add(Record("b.hunt", "Hunt", "allowed", (Func<bool>)(() => true), "trigger", (Func<bool>)(() => ++Hunts > 0)));
        EventHooks.All().Add(Record("a.deaf", "Deaf", "allowed", (Func<bool>)(() => true), "trigger", (Func<bool>)(() => false)));
        AfterlifeHooks.Sections().Add(Record("second", "Second", "order", 2, "visible", (Func<bool>)(() => SecondVisible),
            "build", (Action<Transform>)(t => BookUi.Text(t, "second built", 14f, BookUi.Ink, FontStyles.Normal, TextAlignmentOptions.Left)),
            "refresh", (Action)(() => SectionRefreshes++)));
        // This build throws; the book still prints the section's title and logs the error.
        AfterlifeHooks.Sections().Add(Record("first", "First", "order", 1, "build", (Action<Transform>)(t => throw new InvalidOperationException("broken"))));
        AfterlifeHooks.Pages().Add(Record("notes", "Notes", "build",
            (Action<Transform>)(t => BookUi.Text(t, "page built", 14f, BookUi.Ink, FontStyles.Normal, TextAlignmentOptions.Left)),
            "refresh", (Action)(() => PageRefreshes++)));
        DeadHooks.PublishVoice(() => HearLiving, () => HearLiving = !HearLiving, "V");
        // A new GUID folder means no saved settings from an earlier run. Ana, listed first, is the
        // local player.
        Program.Start(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()),
            Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins"), new[] { "Ana", "Bob", "Cy", "Dan" });
        // Ana dies before any case runs, so every case plays as a dead player.
        Program.Run("die 0");
    }

    /// <summary>
    /// fr and en get the same text. The extra pairs alternate key and value, so an odd count would
    /// throw IndexOutOfRangeException on pairs[i + 1].
    /// </summary>
    static Hashtable Record(string id, string en, params object[] pairs)
    {
        var record = new Hashtable { ["id"] = id, ["fr"] = en, ["en"] = en };
        for (int i = 0; i < pairs.Length; i += 2) record[pairs[i]] = pairs[i + 1];
        return record;
    }
}

public class ModTests : IClassFixture<Match>
{
    readonly Match _match;

    public ModTests(Match match) { _match = match; }

    /// <summary>A new round with the local player dead (2 points) in play by day, then the commands.</summary>
    static string Fresh(params string[] commands)
    {
        // Loading then play starts a new round with Ana dead and 2 points, and "night off" puts it
        // in daytime.
        string output = Program.Run("state loading") + Program.Run("state play") + Program.Run("night off");
        foreach (string command in commands) output += Program.Run(command);
        return output;
    }

    static PlayerController Ana => PlayerController.Local;

    /// <summary>
    /// The speed is scaled by 100 and truncated: 6.25 gives 625 and 5 gives 500.
    /// </summary>
    static int Speed(int player) => (int)(PlayerRegistry.Instance.Players[player].GetMovementSpeed() * 100f);

    /// <summary>A request of the book as a client sends it: the act in the low byte, its argument above.</summary>
    static void Request(int act, int argument) => ActionRequests.Request("afterlife.act", Ana, act | argument << 8, null);

    [Fact]
    public void NightEventsShowAndOneIsCalledPerCycleForThreePoints()
    {
        string day = Fresh("key N", "screen");
        // By day both events are listed but disabled.
        Assert.Contains("CALL AN EVENT · AT NIGHT ONLY\n  [Deaf] (off)\n  [Hunt] (off)", day);
        // The award brings the count from 2 to 3, the price of one call.
        AfterlifeHooks.Award(Ana, 1);
        // Deaf refuses with a toast and leaves the 3 points; Hunt is then paid, and the section
        // closes for the cycle.
        string night = Program.Run("night on") + Program.Run("click Deaf") + Program.Run("screen") + Program.Run("click Hunt") + Program.Run("screen");
        Assert.Contains("== ModToast\n  The event doesn't answer your call.", night);
        Assert.Contains("CALL AN EVENT · 3 POINTS\n  [Deaf]\n  [Hunt]\n", night);
        Assert.Contains("CALL AN EVENT · ALREADY CALLED THIS CYCLE\n  [Deaf] (off)\n  [Hunt] (off)", night);
        Assert.Equal(1, _match.Hunts);
        Assert.Equal(0, AfterlifeHooks.Points(Ana));
        // The successful call is also counted in a PlayerPrefs stat.
        Assert.Equal(1, PlayerPrefs.GetInt("stat.afterlife_events", 0));
    }

    [Fact]
    public void ModSectionsAndPagesShowSortedWithVisibilityRefreshAndTabs()
    {
        // The flag is reset because the shared Match may hold false from another case.
        _match.SecondVisible = true;
        string book = Fresh("key N", "screen");
        // Order 1 comes before order 2, and the throwing "first" section still shows its title.
        Assert.Contains("  First\n  Second\n  second built\n  ON THE CHOSEN LIVING PLAYER", book);
        Assert.Contains("[Powers]\n  [Notes]", book);
        Assert.Contains("Section « first » en erreur : System.InvalidOperationException: broken", _match.Log.ToString());
        int refreshes = _match.SectionRefreshes;
        _match.SecondVisible = false;
        // The half-second wait lets the open book refresh. Second's visibility is read again, and
        // its refresh callback runs.
        string hidden = Program.Run("wait 0.5") + Program.Run("screen");
        Assert.DoesNotContain("Second", hidden);
        Assert.True(_match.SectionRefreshes > refreshes);

        // The Notes tab replaces the powers content with the page, and Powers brings it back.
        string page = Program.Run("click Notes") + Program.Run("screen");
        Assert.Contains("page built", page);
        Assert.DoesNotContain("ON THE CHOSEN LIVING PLAYER", page);
        Assert.True(_match.PageRefreshes > 0);
        Assert.Contains("ON THE CHOSEN LIVING PLAYER", Program.Run("click Powers") + Program.Run("screen"));
    }

    [Fact]
    public void OtherModsReadSpendAndAwardPointsAndReadTheChosenPlayer()
    {
        Fresh("key N", "click Dan");
        Assert.Equal("Dan", AfterlifeHooks.Selected.PlayerData.Username);
        // Dan's death clears the selection that other mods read.
        Program.Run("die 3");
        Assert.Null(AfterlifeHooks.Selected);
        Assert.Equal(2, AfterlifeHooks.Points(Ana));
        // Spending 3 of 2 points and spending a negative amount are both refused; spending 2 uses
        // up the count.
        Assert.False(AfterlifeHooks.Spend(Ana, 3));
        Assert.False(AfterlifeHooks.Spend(Ana, -1));
        Assert.True(AfterlifeHooks.Spend(Ana, 2));
        // From 0, an award of 9 is held at the cap of 5.
        AfterlifeHooks.Award(Ana, 9);
        Assert.Equal(5, AfterlifeHooks.Points(Ana));
    }

    [Fact]
    public void VoiceShowsInTheBookAndTheHudAndSwitches()
    {
        // With the toggle reading false, the book and the HUD show the living muted; Switch calls
        // the toggle.
        _match.HearLiving = false;
        string muted = Fresh("key N", "screen");
        Assert.Contains("Voices of the living: <b>off</b>\n  [Switch]", muted);
        Assert.Contains("[N] Book · Living muted [V]", muted);
        string heard = Program.Run("click Switch") + Program.Run("screen");
        Assert.Contains("Voices of the living: <b>on</b>", heard);
        Assert.Contains("[N] Book · Living audible [V]", heard);
    }

    [Fact]
    public void ActsWithoutPointsTargetOrPlayAreRefusedUnpaid()
    {
        // The meeting leaves Ana with 3 points, and a request made during it is refused.
        Fresh("state meeting");
        Request(1, 1);
        Program.Run("state play");
        // The requests fail for lack of a target: there is no player 7, and player 0 is the dead
        // Ana. Act 9 is refused with only 3 points.
        Request(1, 7);
        Request(1, 0);
        Request(9, 0);
        Assert.Equal(3, AfterlifeHooks.Points(Ana));
        Assert.Equal(500, Speed(1));
        // The accepted request speeds up player 2 alone: 500 × 1.25 = 625.
        Request(1, 2);
        Assert.Equal(625, Speed(2));
        Assert.Equal(500, Speed(1));
        // With no potions, act 9 is refused even at 5 points. The count is then restored so that
        // later cases see 3 again.
        GameManager.Instance.PotionsCount = 0;
        AfterlifeHooks.Award(Ana, 9);
        Request(9, 0);
        GameManager.Instance.PotionsCount = 3;
        Assert.Equal(5, AfterlifeHooks.Points(Ana));
    }

    [Fact]
    public void HarvestStepsStopAtFiftyAndPointsAtTheCap()
    {
        Fresh("key F9");
        // The admin's third +25 step is ignored, so the queued harvest stops at +50.
        for (int i = 0; i < 3; i++) Program.Run("click Récolte du prochain cycle : +25");
        AfterlifeHooks.Award(Ana, 9);
        Request(4, 0);
        // Five -25 steps from +50 stop at -50, so after the meeting loot of 100 counts 50; the
        // points end at the cap of 5.
        for (int i = 0; i < 5; i++) Program.Run("click Récolte du prochain cycle : -25");
        Request(5, 0);
        Program.Run("key F9");
        Program.Run("state meeting");
        Assert.Equal(5, AfterlifeHooks.Points(Ana));
        Assert.Equal("counted 50\n", Program.Run("loot 1 100"));
    }

    [Fact]
    public void DoorsAndEventsAreRefusedUnpaidOnceUsedThisCycle()
    {
        Fresh();
        AfterlifeHooks.Award(Ana, 9);
        // A second door request in the same cycle is refused unpaid: 5 → 4 and no further.
        Request(8, 0);
        Request(8, 0);
        Assert.Equal(4, AfterlifeHooks.Points(Ana));
        Program.Run("night on");
        // At night the first call costs 3 (4 → 1), and the repeat in the same cycle is refused
        // unpaid.
        Request(7, 1);
        Request(7, 1);
        Assert.Equal(1, AfterlifeHooks.Points(Ana));
        Assert.Contains("The event doesn't answer your call.", Program.Run("screen"));
    }
}
