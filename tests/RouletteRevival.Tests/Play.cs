using System;
using System.IO;
using System.Linq;
using GameStandIn;
using MelonLoader;
using RouletteRevival.Example;

namespace RouletteRevival.Tests;

/// <summary>Runs the start's commands in a fresh world, with its own settings folder, and returns what it printed.</summary>
public sealed class Play
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "roulette-tests", Guid.NewGuid().ToString("N"));

    /// <param name="settings">"Key = value" lines for the mod's category, written before the start.</param>
    public Play(params string[] settings)
    {
        Directory.CreateDirectory(_folder);
        MelonPreferences.UserDataDirectory = _folder;
        if (settings.Length > 0)
            File.WriteAllLines(SettingsFile, new[] { "[RouletteRevival]" }.Concat(settings));
        Start = Restart();
    }

    public string SettingsFile => Path.Combine(_folder, "MelonPreferences.cfg");

    /// <summary>What the start printed.</summary>
    public string Start { get; }

    /// <summary>Starts the game anew with the same settings folder; a spin of an earlier world has long stopped.</summary>
    public string Restart() => Capture(() =>
    {
        World.FrameUpdate = null;
        World.Wait(10);
        Session.Start();
    });

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Run(params string[] commands) => Capture(() =>
    {
        foreach (var command in commands)
            Session.Run(command);
    });

    private static string Capture(Action action)
    {
        var original = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(original);
        }

        return output.ToString();
    }
}
