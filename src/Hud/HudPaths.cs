using System;
using System.Collections.Generic;

namespace RouletteRevival.Hud;

/// <summary>
/// Object paths the betting HUD is found by, relative to the table's root.
///
/// Kept separate from <see cref="RouletteHudBinder"/> so that changing where the HUD lives
/// means editing one constant set rather than hunting through the binder.
/// </summary>
public static class HudPaths
{
    /// <summary>Root of the betting UI: a world-space canvas over the table.</summary>
    public const string Canvas = "(Canvas) Roulette Betting (on)";

    /// <summary>The interaction panel: chip controls, clear bets and the totals.</summary>
    public const string Panel = Canvas + "/Roulette table menu interactions (off)";

    /// <summary>
    /// These are matched exactly by Transform.Find, spaces, parentheses and spelling included, so
    /// renaming or moving any of these objects in the table prefab breaks the lookup.
    /// </summary>
    public const string OddsText = Panel + "/current selected odds";
    public const string MaxWinText = Panel + "/potential earnings/slkjflksdjf (1)";
    public const string ClearBetsButton = Panel + "/(button) clear bets";
    public const string TotalBetText = Panel + "/change betting amount/Text (TMP) (1)";
    public const string BetAmountText = Panel + "/change betting amount/layout gruop/Text (TMP)";
    public const string DecreaseBetButton = Panel + "/change betting amount/layout gruop/(button) decrease bet";
    public const string IncreaseBetButton = Panel + "/change betting amount/layout gruop/(button) increase bet";

    /// <summary>
    /// Everything the binder needs. A table missing any of these shows no betting HUD at all
    /// rather than one with dead buttons.
    /// </summary>
    public static IReadOnlyList<string> Required { get; } = new[]
    {
        Canvas,
        Panel,
        OddsText,
        MaxWinText,
        ClearBetsButton,
        TotalBetText,
        BetAmountText,
        DecreaseBetButton,
        IncreaseBetButton,
    };

    /// <summary>The required paths that <paramref name="exists"/> rejects. Pure, hence testable.</summary>
    public static IReadOnlyList<string> FindMissing(Func<string, bool> exists)
    {
        if (exists is null)
        {
            throw new ArgumentNullException(nameof(exists));
        }

        // Collects every miss instead of stopping at the first, so one log line names all absent
        // objects. An empty result means the HUD is complete.
        var missing = new List<string>();
        foreach (string path in Required)
        {
            if (!exists(path))
            {
                missing.Add(path);
            }
        }

        return missing;
    }
}
