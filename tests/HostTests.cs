using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The jobs played in the host (stubs/Host), as a player types them.</summary>
public class HostTests
{
    static readonly string Config = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");

    /// <summary>Starts the host on a fresh config folder, types the commands; returns what it printed.</summary>
    static string Play(string lang, bool developerMode, params string[] commands)
    {
        if (Directory.Exists(Config)) Directory.Delete(Config, true);
        Directory.CreateDirectory(Config);
        File.WriteAllText(Path.Combine(Config, "LycansMods.cfg"), "[Développement]\nModeDeveloppeur = " + developerMode + "\n");
        var start = new ProcessStartInfo("dotnet", "Host.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true,
        };
        start.Environment["LANG"] = lang;
        start.Environment.Remove("LC_ALL");
        using var host = Process.Start(start);
        host.StandardInput.WriteLine(string.Join("\n", commands));
        host.StandardInput.Close();
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        return output;
    }

    static string Play(params string[] commands) => Play("en_US.UTF-8", true, commands);

    [Fact]
    public void LoadBindsItsSettingsInDeveloperModeAndHooksNothingWithout()
    {
        Assert.Contains("Lycans Afterlife 1.1.1 chargé.", Play("quit"));
        string settings = File.ReadAllText(Path.Combine(Config, "lycans.afterlife.cfg"));
        Assert.Equal(15, Regex.Matches(settings, @"^\w+ = ", RegexOptions.Multiline).Count);

        string off = Play("en_US.UTF-8", false, "die 0", "wait 0.5", "key N", "screen");
        Assert.DoesNotContain("chargé", off);
        Assert.DoesNotContain("==", off);
        Assert.False(File.Exists(Path.Combine(Config, "lycans.afterlife.cfg")));
    }
}
