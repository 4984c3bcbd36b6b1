/*
 * Checks that the HUD controller finds the bet amount, total, max win and odds texts, the three
 * buttons and the menu panel under the spawned table by the paths in HudPaths. It also checks that
 * the HUD follows the table when it is respawned elsewhere and lets go of every object when the
 * lobby is left. The show command prints each wired object's full path including the table's
 * instance id, so the tests compare against the id read back from that output. The last test
 * renames one HUD object on the prefab before hosting and checks that the incomplete HUD is
 * reported once and left unwired.
 */
using System.Text.RegularExpressions;
using Il2CppFishNet;
using RouletteRevival.Hud;
using Xunit;

namespace RouletteRevival.Tests;

/// <summary>The betting HUD wired to the spawned table, from the start.</summary>
public class HudTests
{
    /// <summary>
    /// Pulls the table's instance id from the show output; it is empty when no table is listed.
    /// </summary>
    private static string TableId(string show) => Regex.Match(show, @"\[show\] table: Roulette Setup\(Clone\)#(\d+)").Groups[1].Value;

    [Fact]
    public void TheControllerIsWiredToTheTablesOwnHud()
    {
        var play = new Play();
        var output = play.Run("host", "wait 3");
        Assert.Contains("[Roulette Revival] Matched 2 '2 to 1' button(s) to the number rows beside them.", output);
        Assert.Contains("[Roulette Revival] Roulette betting HUD wired up.", output);

        var show = play.Run("show");
        var table = $"Roulette Setup(Clone)#{TableId(show)}/";
        // Each path is the table's own path plus the HudPaths entry, and the bet amount starts at
        // 1,000.
        Assert.Contains($"[show] HUD bet amount: {table}{HudPaths.BetAmountText} \"1,000\"", show);
        Assert.Contains($"[show] HUD total bet: {table}{HudPaths.TotalBetText}", show);
        Assert.Contains($"[show] HUD max win: {table}{HudPaths.MaxWinText}", show);
        Assert.Contains($"[show] HUD odds: {table}{HudPaths.OddsText}", show);
        Assert.Contains($"[show] HUD buttons: increase {table}{HudPaths.IncreaseBetButton}, decrease {table}{HudPaths.DecreaseBetButton}, clear {table}{HudPaths.ClearBetsButton}", show);
        Assert.Contains($"[show] RouletteMenu panel: {table}{HudPaths.Panel}", show);
        // Each column tile is reported beside the top number of its row: 34, 35 and 36.
        Assert.Contains("[show] '2 to 1' tiles: COLUMN_1 COLUMN_2 COLUMN_3 beside row 34 35 36", show);

        // Selecting and deselecting a tile both show up at once.
        Assert.Contains("[show] selected tile: 17", play.Run("tile 17", "show"));
        Assert.Contains("[show] selected tile: none", play.Run("deselect", "show"));
    }

    [Fact]
    public void TheHudFollowsTheTableWhenItMovesAndLetsGoWhenItIsGone()
    {
        var play = new Play();
        var before = TableId(play.Run("host", "wait 3", "show"));

        // Moving gives a new table instance with a different id, and the HUD is wired again to
        // that one.
        var moved = play.Run("look 0 31 118 0", "key F8", "wait 1", "show");
        var after = TableId(moved);
        Assert.NotEqual(before, after);
        Assert.Contains("Roulette betting HUD wired up.", moved);
        Assert.Contains($"[show] HUD odds: Roulette Setup(Clone)#{after}/", moved);

        // After leaving, every HUD slot reports none, so nothing points at the despawned table.
        var gone = play.Run("leave", "wait 1", "show");
        Assert.Contains("[show] HUD bet amount: none", gone);
        Assert.Contains("[show] HUD odds: none", gone);
        Assert.Contains("[show] HUD buttons: increase none, decrease none, clear none", gone);
        Assert.Contains("[show] RouletteMenu panel: none", gone);
    }

    [Fact]
    public void ATableWithAnIncompleteHudIsLoggedOnceAndLeftUnwired()
    {
        var play = new Play();
        var prefab = InstanceFinder.NetworkManager.SpawnablePrefabs.GetObject(true, 2).gameObject;
        // Renaming the odds text on the prefab means every spawned table lacks that path.
        prefab.transform.Find(HudPaths.OddsText).gameObject.name = "odds";

        var output = play.Run("host", "wait 5");
        // Even after five seconds, the problem is logged once and names the missing path.
        Assert.Single(Regex.Matches(output, "betting HUD is incomplete"));
        Assert.Contains($"(missing: {HudPaths.OddsText}). Leaving it unwired.", output);
        Assert.DoesNotContain("wired up", output);
        Assert.Contains("[show] HUD total bet: none", play.Run("show"));
    }
}
