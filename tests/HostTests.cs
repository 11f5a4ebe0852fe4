/*
 * Drives the host program end to end. Each case starts Host.dll as a child process on a fresh
 * config folder, feeds it a script of typed commands on standard input, and checks the text it
 * prints and the settings file it leaves behind. Play sets the language through LANG and the
 * developer-mode flag through the shared config file. Screens cuts the printed output into its
 * screen dumps, and FivePoints is a command prefix that tops the local player up through the admin
 * panel. The config folder is the only state that survives between runs, and every Play deletes it
 * first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The jobs played in the host (stubs/Host), as a player types them.</summary>
public class HostTests
{
    /// <summary>
    /// Config sits beside Host.dll, which is started from AppContext.BaseDirectory. After the host
    /// exits, lycans.afterlife.cfg is read back from here.
    /// </summary>
    static readonly string Config = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");

    /// <summary>Starts the host on a fresh config folder, types the commands; returns what it printed.</summary>
    static string Play(string lang, bool developerMode, params string[] commands)
    {
        // Deleting the folder first means every run starts without a saved lycans.afterlife.cfg,
        // so settings changed in one case never reach the next.
        if (Directory.Exists(Config)) Directory.Delete(Config, true);
        Directory.CreateDirectory(Config);
        // The shared file carries only the developer-mode flag, written as True or False by bool's
        // ToString. With False the plug-in does not load, as the first case checks.
        File.WriteAllText(Path.Combine(Config, "mods.shared.cfg"), "[Développement]\nModeDeveloppeur = " + developerMode + "\n");
        var start = new ProcessStartInfo("dotnet", "Host.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true,
        };
        // LANG selects the host's UI culture and so its language.
        start.Environment["LANG"] = lang;
        // LC_ALL is removed because on Unix it takes precedence over LANG and would override the
        // language chosen here.
        start.Environment.Remove("LC_ALL");
        using var host = Process.Start(start);
        // All commands are written at once, one per line. Closing standard input then gives the
        // host end of input, which lets it finish so that ReadToEnd returns.
        host.StandardInput.WriteLine(string.Join("\n", commands));
        host.StandardInput.Close();
        // Output is read to the end before WaitForExit, so a host that fills the pipe buffer
        // cannot block while the test waits for it.
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        return output;
    }

    /// <summary>
    /// The default run is English with developer mode on.
    /// </summary>
    static string Play(params string[] commands) => Play("en_US.UTF-8", true, commands);

    /// <summary>The screens printed, in order.</summary>
    static string[] Screens(string output) =>
        Regex.Matches(output, @"(^(==|  ).*\n)*cursor: \w+", RegexOptions.Multiline).Select(m => m.Value).ToArray();

    /// <summary>The host's admin gives the local player 5 points.</summary>
    static readonly string[] FivePoints = { "key F9", "click Ana", "click +5 points", "key F9" };

    [Fact]
    public void LoadBindsItsSettingsInDeveloperModeAndHooksNothingWithout()
    {
        // The load message appears, and the settings file holds 15 key lines, one per bound
        // setting.
        Assert.Contains("Lycans Afterlife 1.1.1 chargé.", Play("quit"));
        string settings = File.ReadAllText(Path.Combine(Config, "lycans.afterlife.cfg"));
        Assert.Equal(15, Regex.Matches(settings, @"^\w+ = ", RegexOptions.Multiline).Count);

        // With developer mode off, the same death and N key give no load message, no panel (no ==
        // header) and no settings file.
        string off = Play("en_US.UTF-8", false, "die 0", "wait 0.5", "key N", "screen");
        Assert.DoesNotContain("chargé", off);
        Assert.DoesNotContain("==", off);
        Assert.False(File.Exists(Path.Combine(Config, "lycans.afterlife.cfg")));
    }

    [Fact]
    public void DeathGrantsItsPointsOnceKeepingHigherPoints()
    {
        // Dying grants 2 points and Rush on Bob costs 1, leaving 1 / 5.
        Assert.Contains("Influence: 1 / 5", Play("die 0", "key N", "click Bob", "click Rush", "wait 1", "screen"));
        // After the admin raises the count to 5, dying does not lower it to the death grant.
        Assert.Contains("Influence: 5 / 5", Play(FivePoints.Concat(new[] { "die 0", "key N", "screen" }).ToArray()));
    }

    [Fact]
    public void MeetingHandsOutPointsMakesTheHarvestCurrentAndResetsTheVote()
    {
        // The first screen after Bless and a meeting shows the pending +25 % made current. By the
        // second meeting the count has reached 2, and Shorten is enabled again, so the earlier
        // vote was cleared.
        string[] screens = Screens(Play("die 0", "key N", "click Bless", "state meeting", "screen",
            "click Shorten", "state play", "state meeting", "screen"));
        Assert.Contains("Influence: 1 / 5", screens[0]);
        Assert.Contains("0 %  ·  current: +25 %", screens[0]);
        Assert.Contains("Influence: 2 / 5", screens[1]);
        Assert.Contains("[Shorten the meeting · -10 s]\n", screens[1]);
    }

    [Fact]
    public void RoundLoadClearsPointsTimersAndHarvestAndClosesTheBook()
    {
        string output = Play(new[] { "die 0", "key N", "click Bob", "click Rush" }.Concat(FivePoints).Concat(new[] { "click Bless",
            "state loading", "screen", "state play", "key N", "screen", "player 1" }).ToArray());
        string[] screens = Screens(output);
        // A dump of only "cursor: hidden" means no panel was printed: loading closed the book and
        // removed the HUD.
        Assert.Equal("cursor: hidden", screens[0]);
        // In the new round the count is back at 2 and the harvest at 0, although FivePoints had
        // raised the count to 5 and Bless had queued +25 %.
        Assert.Contains("Influence: 2 / 5", screens[1]);
        Assert.Contains("0 %  ·  current: 0 %", screens[1]);
        // Bob's speed is back at 5, so the Rush on him ended with the round.
        Assert.Contains("Bob: alive, hunger 50, speed 5", output);
    }

    [Fact]
    public void HudShowsForTheDeadInAMatchOnly()
    {
        string[] screens = Screens(Play("screen", "die 0", "screen", "state loading", "screen"));
        Assert.Equal("cursor: hidden", screens[0]);
        // "bar 40 %" is the share of the cap held: 2 / 5 = 0.4.
        Assert.Contains("== AbilityHud\n  A\n  Afterlife\n  [N] Book\n  2\n  bar 40 %", screens[1]);
        Assert.Equal("cursor: hidden", screens[2]);
    }

    [Fact]
    public void BookOpensWithNForTheDeadUnlessAPanelHoldsTheCursor()
    {
        string[] screens = Screens(Play("key N", "screen", "die 0", "key N", "screen", "key N", "screen",
            "key N", "key Escape", "screen", "key N", "click Close", "screen", "key F8", "key N", "screen"));
        // The six dumps are: alive (no book); dead with N (open); N again (closed); N then Escape
        // (closed); N then Close (closed); N while the F8 config panel is open (no book).
        Assert.Equal(new[] { false, true, false, false, false, false }, screens.Select(s => s.Contains("LycansAfterlifeBook")));
        // Opening the book shows the cursor and closing it hides the cursor again.
        Assert.EndsWith("cursor: shown", screens[1]);
        Assert.EndsWith("cursor: hidden", screens[2]);
    }

    [Fact]
    public void RosterListsTheLivingAndForgetsAChosenPlayerWhoDies()
    {
        string[] screens = Screens(Play("die 0", "key N", "screen", "click Bob", "screen", "die 1", "wait 0.5", "screen"));
        // Ana, the local player, is dead, so the roster lists only the other three. Rush is
        // disabled until a target is chosen.
        Assert.Contains("THE LIVING\n  [Bob]\n  [Cy]\n  [Dan]\n", screens[0]);
        Assert.Contains("[Rush · 1] (off)", screens[0]);
        Assert.Contains("[Rush · 1]\n", screens[1]);
        // After Bob dies and half a second passes, he drops out of the list and Rush is disabled
        // again, since his selection was cleared.
        Assert.Contains("THE LIVING\n  [Cy]\n  [Dan]\n", screens[2]);
        Assert.Contains("[Rush · 1] (off)", screens[2]);
    }

    [Fact]
    public void PowersLiftFeedAndHinderTheChosenPlayerForThirtySeconds()
    {
        string output = Play(FivePoints.Concat(new[] { "die 0", "key N", "click Bob", "click Rush", "click Breath",
            "click Cy", "click Hinder", "player 1", "player 2", "screen", "wait 31", "player 1" }).ToArray());
        // Rush takes Bob from 5 to 5 × 1.25 = 6.25, and Breath takes his hunger from 50 to 70.
        // Hinder takes Cy from 5 to 5 × 0.8 = 4. The three buys cost 4 of the 5 points.
        Assert.Contains("Bob: alive, hunger 70, speed 6.25", output);
        Assert.Contains("Cy: alive, hunger 50, speed 4", output);
        Assert.Contains("Influence: 1 / 5", output);
        // After 31 s Bob's speed is back at 5 while his hunger stays at 70. The \n makes the line
        // end right after the 5.
        Assert.Contains("Bob: alive, hunger 70, speed 5\n", output);
    }

    [Fact]
    public void HarvestBoughtDuringPlayScalesLootAfterTheMeeting()
    {
        string output = Play(FivePoints.Concat(new[] { "die 0", "key N", "click Bless", "click Bless", "screen",
            "loot 1 100", "state meeting", "state play", "loot 1 100" }).ToArray());
        // Two Bless buys queue +50 % while the current harvest stays at 0, and Bless is then
        // disabled.
        Assert.Contains("+50 %  ·  current: 0 %", output);
        Assert.Contains("[Bless · 2] (off)", output);
        // Loot worth 100 counts 100 before the meeting and 150 after it, once the queued +50 % is
        // current.
        Assert.Contains("counted 100\ncounted 150", output);
    }

    [Fact]
    public void DoorsFlipOncePerCycle()
    {
        string output = Play("die 0", "key N", "click Doors", "world", "screen", "state meeting", "state play", "click Doors", "world");
        // Each flip swaps the first two doors while the third stays locked. The second flip is
        // allowed because a meeting and a new play phase began a new cycle.
        Assert.Equal(new[] { "closed, open, locked", "open, closed, locked" },
            Regex.Matches(output, "doors: (.*)").Select(m => m.Groups[1].Value));
        // Right after a flip, Doors stays disabled for the rest of that cycle.
        Assert.Contains("[Doors · 1] (off)", output);
    }

    [Fact]
    public void PotionsTakeTheirColoursNewEffectWithoutAnotherHandOut()
    {
        string output = Play(FivePoints.Concat(new[] { "die 0", "key N", "click Potions", "world", "screen" }).ToArray());
        Assert.Contains("Potions retirées : 3 potion(s) changée(s).", output);
        // The backreferences require each colour's printed effect to equal the effect drawn for
        // it, in order.
        Assert.Matches(@"potions: colour 0 (\w+), colour 1 (\w+), colour 2 (\w+)\neffects drawn: \1, \2, \3\n", output);
        // The hand-out count stays at 1: the effects changed without the game handing the potions
        // out again.
        Assert.Contains("alchemist hand-outs: 1", output);
        // The potion change costs all 5 points.
        Assert.Contains("Influence: 0 / 5", output);
    }

    [Fact]
    public void DeadVotesShortenTheMeetingOnceEachDownToTheFloor()
    {
        string output = Play("die 0", "key N", "state meeting", "click Shorten", "world", "screen", "key F9",
            "click Abréger", "click Abréger", "click Abréger", "click Abréger", "click Abréger", "world", "screen");
        // One dead player's vote cuts the meeting clock by 10 s, down to 50 s left, and its button
        // then reads "Vote counted" and is disabled.
        Assert.Contains("vote: 50 s left", output);
        Assert.Contains("[Vote counted] (off)", output);
        Assert.Contains("vote: 15 s left", output);
        // The admin's repeated clicks give cuts of 10 s and then a last cut of only 3 s, and the
        // clock stops at 15 s left.
        Assert.Contains("== ModToast\n  The dead grow impatient: -10 s\n  The dead grow impatient: -10 s\n"
            + "  The dead grow impatient: -10 s\n  The dead grow impatient: -10 s\n  The dead grow impatient: -3 s\n", output);
    }

    [Fact]
    public void ConfigPanelListsTheSettingsAndSavesAChange()
    {
        string output = Play("key F8", "screen", "click + Points maximum", "click - Coût d'une entrave", "key F8", "die 0", "key N", "screen");
        // F8 prints the panel title, the on switch and the French description. The <b> tags are
        // printed as written.
        Assert.Contains("== ModConfigPanel\n  Lycans Afterlife\n  [Active: yes]\n  Les morts gardent", output);
        Assert.Contains("<b>Rule</b> · Once <b>dead</b>", output);
        // Each numeric setting gets - and + buttons around its value and range; Points maximum is
        // 5 within 1 – 20.
        Assert.Contains("[- Points maximum]\n  5 (1 – 20)\n  [+ Points maximum]", output);
        Assert.Equal(13, Regex.Matches(output, @"\[\+ ").Count);
        // The raised cap shows in the book as 2 / 6, and the lowered cost as Hinder · 1. Both
        // changes are saved to the file.
        Assert.Contains("Influence: 2 / 6", output);
        Assert.Contains("[Hinder · 1]", output);
        string settings = File.ReadAllText(Path.Combine(Config, "lycans.afterlife.cfg"));
        Assert.Contains("PointsMax = 6", settings);
        Assert.Contains("Malediction = 1", settings);
    }

    [Fact]
    public void AdminRunsTheCommandsWhileReadyWithoutPaying()
    {
        string output = Play("die 0", "key F9", "screen", "click Ana", "click +5 points", "click Dan", "click Entrave",
            "player 3", "key F9", "key N", "screen");
        // In the admin panel, the chosen-player point command is enabled, while shortening is
        // disabled outside a meeting.
        Assert.Contains("[Joueur choisi : +1 point]\n", output);
        Assert.Contains("[Abréger le meeting] (off)", output);
        // The admin's Hinder slows Dan to 4 and leaves the 5 points untouched.
        Assert.Contains("Dan: alive, hunger 50, speed 4", output);
        Assert.Contains("Influence: 5 / 5", output);
    }

    [Fact]
    public void PaidPowersAndCountedVotesAreReported()
    {
        string output = Play("die 0", "key N", "click Bob", "click Rush", "state meeting", "click Shorten");
        // Each paid power and each counted vote is logged as an achievement stat.
        Assert.Contains("[Achievements] afterlife_powers = 1", output);
        Assert.Contains("[Achievements] afterlife_hurries = 1", output);
    }

    [Fact]
    public void TextsAreFrenchOnAFrenchSystemAndEnglishOtherwise()
    {
        string french = Play("fr_FR.UTF-8", true, "die 0", "key N", "screen");
        Assert.Contains("GRIMOIRE DES DÉFUNTS", french);
        Assert.Contains("[Élan · 1]", french);
        Assert.Contains("  Au-delà\n  [N] Livre\n", french);
        string english = Play("die 0", "key N", "screen");
        Assert.Contains("BOOK OF THE DEPARTED", english);
        Assert.Contains("[Rush · 1]", english);
        Assert.Contains("  Afterlife\n  [N] Book\n", english);
    }

    [Fact]
    public void OffSwitchStopsTheRulesTheRequestsAndTheHud()
    {
        string output = Play("die 0", "key N", "click Bless", "state meeting", "state play", "click Bob",
            "key F8", "click Active", "key F8", "click Rush", "player 1", "loot 1 100", "screen");
        Assert.Contains("Bob: alive, hunger 50, speed 5", output);
        Assert.Contains("counted 100", output);
        // The last dump still shows the book at 1 / 5 but no HUD, and the file keeps Active =
        // False.
        Assert.Contains("Influence: 1 / 5", Screens(output).Last());
        Assert.DoesNotContain("AbilityHud", Screens(output).Last());
        Assert.Contains("Active = False", File.ReadAllText(Path.Combine(Config, "lycans.afterlife.cfg")));
    }
}
