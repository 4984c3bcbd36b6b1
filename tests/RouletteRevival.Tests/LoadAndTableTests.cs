/*
 * Covers startup and the table's life: the settings file written on load and the patches it
 * reports, one table spawned after hosting, none when disabled or when the world already has one,
 * and relocation with a function key that saves the pose. It also checks the lock that blocks the
 * table for players without the mod and how spin requests are dispatched to a single result. Each
 * test starts its own Play, so settings given to its constructor apply from load, and Restart
 * loads again from the saved file.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameStandIn;
using Il2CppFishNet;
using Xunit;

namespace RouletteRevival.Tests;

/// <summary>Loading, spawning, relocating, the table lock and spin dispatch, from the start.</summary>
public class LoadAndTableTests
{
    [Fact]
    public void LoadWritesTheSettingsAndListsThePatches()
    {
        var play = new Play();

        Assert.Contains("[Roulette Revival] Loaded. Host a lobby to place the table; host presses F8 to move it.", play.Start);
        // Seven patches are reported at load, one of them the IsSpinning getter.
        Assert.Equal(7, Regex.Matches(play.Start, @"\[Roulette Revival\] Patched \w+\.\w+").Count);
        Assert.Contains("Patched RouletteSpinner.get_IsSpinning", play.Start);
        var file = File.ReadAllText(play.SettingsFile);
        foreach (var entry in new[] { "Enabled = true", "UseCustomPosition = false", "PositionX = 2.32", "PositionY = 31.39", "PositionZ = 125.85", "Yaw = 327.56", "RelocateKey = \"F8\"", "ChatBetting = true", "ChatBetMaxPerSpin = 500000", "BlockTableWithoutMod = true" })
            Assert.Contains(entry, file);
    }

    [Fact]
    public void AnUnusableRelocateKeyWarnsAndF8StillMoves()
    {
        // A letter key is refused with a warning, and F8 is used instead.
        var play = new Play("RelocateKey = \"Q\"");

        Assert.Contains("[Roulette Revival] [Warning] RelocateKey 'Q' is not F1-F12; using F8.", play.Start);
        Assert.Contains("moved to", play.Run("host", "wait 3", "key F8"));
    }

    [Fact]
    public void HostingSpawnsOneTableOnTheFloorAtTheDefaultSpot()
    {
        var play = new Play();

        // The table appears between 1.9 and 2.9 seconds after hosting, and only once. The log
        // rounds the pose, so 2.32 shows as 2.3 and yaw 327.56 as 328. Height shows as 31.0 rather
        // than the configured 31.39.
        Assert.DoesNotContain("spawned", play.Run("host", "wait 1.9"));
        Assert.Contains("[Roulette Revival] Roulette table spawned at (2.3, 31.0, 125.9) yaw 328.", play.Run("wait 1"));
        Assert.DoesNotContain("spawned", play.Run("wait 3"));
        Assert.Contains("[show] table: Roulette Setup(Clone)#", play.Run("show"));
        // Leaving and hosting again spawns a fresh table.
        Assert.Contains("Roulette table spawned at (2.3, 31.0, 125.9)", play.Run("leave", "host", "wait 3"));
    }

    [Fact]
    public void NoTableWhenDisabledOrWhenTheWorldHasOne()
    {
        Assert.DoesNotContain("[world] Spawned Roulette", new Play("Enabled = false").Run("host", "wait 3", "key F8"));

        var play = new Play();
        play.Run("host");
        var prefab = InstanceFinder.NetworkManager.SpawnablePrefabs.GetObject(true, 2).gameObject;
        // A table put in the world before spawn time stops the plugin from adding its own.
        UnityEngine.Object.Instantiate(prefab, new UnityEngine.Vector3(0f, 31f, 120f), UnityEngine.Quaternion.identity);
        var output = play.Run("wait 3");
        Assert.Contains("A roulette table already exists in this world; not spawning another.", output);
        Assert.DoesNotContain("spawned", output);
    }

    [Fact]
    public void RelocateKeyMovesTheTableInFrontOfTheViewAndSavesIt()
    {
        var play = new Play("RelocateKey = \"F5\"");
        // Before a lobby exists, the key only prompts.
        Assert.Contains("Join or host a lobby before moving the roulette table.", play.Run("key F5"));
        play.Run("host", "wait 3");

        // Once F5 is the relocate key, F8 no longer moves the table.
        Assert.DoesNotContain("moved", play.Run("look 10 31 120 90", "key F8"));
        // F5 despawns the old table and puts a new one in front of the view. Looking along yaw 90
        // from x 10 gives x 12.5, with the table turned to yaw 180.
        var output = play.Run("key F5");
        Assert.Contains("[world] Despawned Roulette Setup(Clone)", output);
        Assert.Contains("[Roulette Revival] Roulette table moved to (12.5, 31.0, 120.0) yaw 180 and saved.", output);
        var file = File.ReadAllText(play.SettingsFile);
        Assert.Contains("UseCustomPosition = true", file);
        Assert.Contains("PositionX = 12.5", file);
        Assert.Contains("Yaw = 180", file);

        // After a restart, the saved custom pose is used for the spawn.
        play.Restart();
        Assert.Contains("Roulette table spawned at (12.5, 31.0, 120.0) yaw 180.", play.Run("host", "wait 3"));
    }

    [Fact]
    public void TheTableIsLockedForPlayersWithoutTheModOnlyWhenAskedTo()
    {
        var locked = new Play().Run("host", "wait 3", "show");
        Assert.Contains("Table locked for players without the mod", locked);
        // By default the synced spin time holds the lock value instead of a real time.
        Assert.Contains("[show] synced spin time: 1000000000000", locked);

        var play = new Play("BlockTableWithoutMod = false");
        // With the lock off, a spin stores its real start time, about six seconds before the show
        // that follows the wait.
        play.Run("host", "wait 3", "join Bob", "spin Bob", "wait 6");
        var open = play.Run("show");
        Assert.DoesNotContain("locked", open);
        var synced = double.Parse(Regex.Match(open, @"synced spin time: ([\d.]+)").Groups[1].Value);
        Assert.InRange(synced, UnityEngine.Time.unscaledTime - 6.1, UnityEngine.Time.unscaledTime - 5.9);
    }

    [Fact]
    public void ASpinDrawsOneNumberAndTheTableGetsTheWheelsOwnTime()
    {
        var play = new Play();
        play.Run("host", "wait 3", "join Bob", "seed 7");

        // Two quick spins and a third one second later still yield one result, since requests are
        // ignored while the wheel turns.
        var output = play.Run("spin Bob", "spin Bob", "wait 1", "spin Bob");
        var results = Regex.Matches(output, @"\[wheel\] The table shows (\d+) \w+ after ([\d.]+) s\.");
        var result = Assert.Single(results);
        Assert.InRange(int.Parse(result.Groups[1].Value), 0, 36);
        // The table gets the wheel's own five-second duration.
        Assert.Equal("5.00", result.Groups[2].Value);
        Assert.Single(Regex.Matches(output, @"\[wheel\] The wheel turns for 5.00 s toward " + result.Groups[1].Value));
        // Once the wheel has stopped, a new spin is accepted.
        Assert.Contains("[wheel] The table shows", play.Run("wait 5", "spin Bob"));
    }
}
