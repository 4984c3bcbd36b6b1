using System.Collections.Generic;
using Il2Cpp;
using MelonLoader;
using UnityEngine;

namespace RouletteRevival.Hud;

/// <summary>
/// Clears the controller's selected roulette tile when that tile's selectable is deselected,
/// so a stale selection is not left behind once the UI hides.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Il2Cpp.AnimationSelectableUi), nameof(Il2Cpp.AnimationSelectableUi.Deselect))]
internal static class TileDeselectPatch
{
    /// <summary>
    /// Runs after every Deselect call on any selectable, so it must return quietly when no roulette
    /// tile is selected.
    /// </summary>
    static void Postfix(Il2Cpp.AnimationSelectableUi __instance)
    {
        // An exception here would otherwise escape into the game's Deselect call. A failure only
        // logs a warning.
        try
        {
            var ui = Il2Cpp.UiReferenceController.Instance;
            if (ui == null)
            {
                return;
            }

            Il2Cpp.RouletteButtonUI tile = ui.currentSelectedRouletteButton;
            if (tile == null)
            {
                return;
            }

            // One native object can be reached through different managed wrappers, so identity is
            // decided by the native pointer, not by reference equality.
            Il2Cpp.AnimationSelectableUi sel = tile.selectableUi;
            // selectableUi can be null; compare native pointers only when it is set.
            if (sel != null && sel.Pointer == __instance.Pointer)
            {
                ui.currentSelectedRouletteButton = null;
            }
        }
        catch (System.Exception e)
        {
            MelonLoader.Melon<RouletteRevivalMod>.Logger.Warning("Could not clear the deselected roulette tile: " + e.Message);
        }
    }
}

/// <summary>
/// Points the game's singleton UI controller at this table's betting HUD.
///
/// <see cref="UiReferenceController"/> is how the game finds the betting UI: the bet/total/payout
/// text, the bet buttons, and the menu-toggle shortcut. <see cref="RouletteHudParts"/> finds every
/// one of them under the table, so binding is nothing more than copying those references across.
///
/// The wiring is stored on the controller and survives a destroyed table, so unbinding clears it
/// again rather than leaving the controller holding destroyed Unity objects.
/// </summary>
public sealed class RouletteHudBinder
{
    /// <summary>How often to look for new tables while the lobby is up.</summary>
    const float ScanIntervalSeconds = 0.25f;

    UiReferenceController _boundUi;
    RouletteTable _boundTable;

    /// <summary>A table whose HUD is incomplete, so the log isn't repeated every scan.</summary>
    RouletteTable _rejectedTable;

    bool _isBound;
    float _nextScanTime;

    /// <summary>The table's menu panel, for the hotkey to close from outside the HUD.</summary>
    internal static GameObject ActivePanel { get; private set; }

    static MelonLogger.Instance Log => MelonLoader.Melon<RouletteRevivalMod>.Logger;

    /// <summary>
    /// Called every frame. At most once a scan interval: drops a binding whose controller or table is
    /// gone (or whose controller was replaced), then binds the live controller to a table in the world.
    /// </summary>
    public void Tick()
    {
        if (Time.unscaledTime < _nextScanTime)
        {
            return;
        }

        _nextScanTime = Time.unscaledTime + ScanIntervalSeconds;

        if (_isBound && _boundUi == null)
        {
            ForgetBinding();
        }
        else if (_isBound && (_boundTable == null || UiReferenceController.Instance != _boundUi))
        {
            Unbind(_boundUi);
        }

        UiReferenceController ui = UiReferenceController.Instance;
        if (_isBound || ui == null)
        {
            return;
        }

        RouletteTable table = UnityEngine.Object.FindObjectOfType<RouletteTable>();
        if (table != null && table != _rejectedTable)
        {
            Bind(ui, table);
        }
    }

    void Bind(UiReferenceController ui, RouletteTable table)
    {
        // On a missing part, nothing on the controller is touched. Any earlier wiring stays as it
        // was, and the table is remembered so the error isn't logged every scan.
        if (!RouletteHudParts.TryFind(table, out RouletteHudParts parts, out IReadOnlyList<string> missing))
        {
            Log.Error($"Roulette table found but its betting HUD is incomplete (missing: {string.Join(", ", missing)}). Leaving it unwired.");
            _rejectedTable = table;
            return;
        }

        // Destroyed chip buttons are removed before Roulette_Setup runs over the controller's
        // lists.
        PruneDestroyedButtons(ui);

        ColumnButtonFix.Apply(table);

        ui.rouletteBetAmountText = parts.BetAmountText;
        ui.rouletteCurrentTotalBetText = parts.TotalBetText;
        ui.rouletteMaxWinText = parts.MaxWinText;
        ui.rouletteCurrentOddsText = parts.OddsText;
        ui.rouletteIncreaseBetButton = parts.IncreaseButton;
        ui.rouletteDecreaseBetButton = parts.DecreaseButton;
        ui.rouletteClearBetsButton = parts.ClearButton;

        InteractionMenuWriter.SetRouletteMenu(ui, parts.Panel, parts.FirstSelectable);

        // Runs only after every reference and the menu entry are assigned. Called earlier, the
        // controller would still hold the previous table's references or nulls.
        ui.Roulette_Setup();

        // The binding is recorded only after setup returns, so an exception in the steps above
        // leaves the binder unbound.
        _boundUi = ui;
        _boundTable = table;
        _isBound = true;
        ActivePanel = parts.Panel;

        Log.Msg("Roulette betting HUD wired up.");
    }

    /// <summary>
    /// Writes to the controller, so the controller must still be alive. When it may be destroyed,
    /// use ForgetBinding instead.
    /// </summary>
    void Unbind(UiReferenceController ui)
    {
        PruneDestroyedButtons(ui);

        ui.rouletteBetAmountText = null;
        ui.rouletteCurrentTotalBetText = null;
        ui.rouletteMaxWinText = null;
        ui.rouletteCurrentOddsText = null;
        ui.rouletteIncreaseBetButton = null;
        ui.rouletteDecreaseBetButton = null;
        ui.rouletteClearBetsButton = null;

        // Keeps a RouletteMenu entry but with a null panel. If none existed, SetRouletteMenu adds
        // one.
        InteractionMenuWriter.SetRouletteMenu(ui, panel: null, firstSelectable: null);
        ForgetBinding();
    }

    /// <summary>Forget the link without touching the (possibly destroyed) controller.</summary>
    void ForgetBinding()
    {
        _boundUi = null;
        _boundTable = null;
        // Clearing this means a previously rejected table is no longer exempt from being checked
        // and logged again.
        _rejectedTable = null;
        _isBound = false;
        ActivePanel = null;
    }

    /// <summary>
    /// Drops chip buttons that Unity has destroyed from the controller's list, so stale entries
    /// are never used later.
    /// </summary>
    static void PruneDestroyedButtons(UiReferenceController ui)
    {
        Il2CppSystem.Collections.Generic.List<RouletteButtonUI> buttons = ui.rouletteButtons;
        if (buttons == null)
        {
            return;
        }

        // Walks backwards so RemoveAt never shifts an entry that is still to be checked.
        for (int i = buttons.Count - 1; i >= 0; i--)
        {
            // Unity's overloaded == reports a destroyed object as null, which this test relies on.
            if (buttons[i] == null)
            {
                buttons.RemoveAt(i);
            }
        }
    }
}
