/*
 * Start builds a fresh world, loads the mod and hooks the loader's update into the world's frame
 * loop, so it must run before any Run. Run echoes a line and splits it into words. The lowercased
 * first word picks one World action in Dispatch, and the other words are its arguments. A bad
 * argument is answered with the usage text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GameStandIn;
using MelonLoader;

namespace RouletteRevival.Example;

/// <summary>
/// Plays MelonLoader's part (loads the mod from its assembly, one update a game frame) and the players'
/// part (one typed command a line) in the stand-in world.
/// </summary>
public static class Session
{
    private const string Usage =
        "commands: host | leave | join NAME | drop NAME | say NAME TEXT... | board NAME SPOT AMOUNT [SPOT AMOUNT...] | " +
        "spin NAME | key KEY | look X Y Z YAW [PITCH] | tile N | deselect | wait SECONDS | seed N | show";

    /// <summary>A fresh world with the mod loaded into it, as when the game starts.</summary>
    public static void Start()
    {
        // With the invariant culture, the world's number formats such as N0 and 0.0 print the same
        // separators on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        World.Reset();
        var loader = MelonModLoader.Load(Assembly.Load("RouletteRevival"));
        // Each World.RunFrame, from the key and wait commands, moves the clock and then calls this
        // update.
        World.FrameUpdate = loader.Update;
    }

    /// <summary>Echoes one command and runs it.</summary>
    public static void Run(string line)
    {
        Console.WriteLine("> " + line);
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;

        try
        {
            Dispatch(words[0].ToLowerInvariant(), words[1..]);
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException or FormatException or ArgumentException)
        {
            Console.WriteLine(Usage);
        }
    }

    private static void Dispatch(string command, string[] args)
    {
        switch (command)
        {
            case "host": World.Host(); break;
            case "leave": World.Leave(); break;
            case "join": World.Join(args[0]); break;
            case "drop": World.Drop(args[0]); break;
            case "say": World.Say(args[0], string.Join(' ', args[1..])); break;
            // An odd count is a name followed by whole SPOT AMOUNT pairs: board NAME 17 500 red
            // 200 gives (17, 500) and (red, 200). An even count matches no case, reaches default
            // and prints the usage.
            case "board" when args.Length % 2 == 1:
                World.Board(args[0], args[1..].Chunk(2).Select(p => (p[0], long.Parse(p[1], CultureInfo.InvariantCulture))));
                break;
            case "spin": World.Spin(args[0]); break;
            case "key": World.PressKey(args[0]); break;
            case "look":
                var n = args.Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                // A fifth number sets the pitch; without it the pitch is 0, so the host looks
                // level.
                World.Look(n[0], n[1], n[2], n[3], n.Length > 4 ? n[4] : 0f);
                break;
            case "tile": World.SelectTile(int.Parse(args[0], CultureInfo.InvariantCulture)); break;
            case "deselect": World.Deselect(); break;
            case "wait": World.Wait(float.Parse(args[0], CultureInfo.InvariantCulture)); break;
            case "seed": World.Seed(int.Parse(args[0], CultureInfo.InvariantCulture)); break;
            case "show": World.Show(); break;
            default: Console.WriteLine(Usage); break;
        }
    }
}
