using System;
using System.Collections.Generic;
using Il2Cpp;
using Il2CppInterop.Runtime.InteropTypes;
using MelonLoader;
using RouletteRevival.ChatBetting;
using UnityEngine;

namespace RouletteRevival.Hud;

/// <summary>
/// Gives the betting panel working '2 to 1' buttons.
///
/// <para>
/// The column buttons are found as a sibling group whose buttons all carry a column bet type, and a group
/// of number buttons of the same size is found beside them. Each column button gets the column of the
/// number at the same position (numbers 1..36, column by the number modulo three).
/// </para>
/// </summary>
public static class ColumnButtonFix
{
    private static MelonLogger.Instance Log => Melon<RouletteRevivalMod>.Logger;

    /// <summary>
    /// Every failure is logged as a warning and never thrown to the caller.
    /// </summary>
    public static void Apply(RouletteTable table)
    {
        try
        {
            MatchColumnsToRows(table);
        }
        catch (Exception ex)
        {
            Log.Warning($"Couldn't check the betting menu's '2 to 1' buttons: {ex.Message}");
        }
    }

    private static void MatchColumnsToRows(RouletteTable table)
    {
        var groups = ButtonsByParent(table);
        // The first group whose buttons are all column bets is taken.
        var columnButtons = FindGroup(groups, group => IsColumnGroup(group));
        // An equal count keeps numberRows[i] in range for every column button. Pairing follows the
        // order GetComponentsInChildren returns.
        var numberRows = FindGroup(groups, group => columnButtons is not null
            && group.Count == columnButtons.Count
            && IsNumberGroup(group));
        if (columnButtons is null || numberRows is null)
        {
            Log.Warning("Couldn't find the betting menu's '2 to 1' buttons; column bets may land on the wrong row.");
            return;
        }

        var fixedCount = 0;
        for (var i = 0; i < columnButtons.Count; i++)
        {
            // If the number at index 0 is 34, then 34 % 3 is 1, so button 0 becomes Column1.
            var column = ColumnRows.ColumnOf(numberRows[i].betNumber);
            // BetKind and RouletteBetType are compared by numeric value. Only mismatched buttons
            // are changed and counted, so a correct panel logs nothing.
            if (column.HasValue && (int)columnButtons[i].betType != (int)column.Value)
            {
                columnButtons[i].betType = (RouletteBetType)column.Value;
                fixedCount++;
            }
        }

        if (fixedCount > 0)
            Log.Msg($"Matched {fixedCount} '2 to 1' button(s) to the number rows beside them.");
    }

    /// <summary>Buttons grouped by the transform they live in (one sibling group per panel row).</summary>
    private static List<List<RouletteButtonUI>> ButtonsByParent(RouletteTable table)
    {
        // Parallel lists: parentPointers[i] is the key for groups[i]. Buttons without a parent
        // share the IntPtr.Zero group.
        List<List<RouletteButtonUI>> groups = new();
        List<nint> parentPointers = new();
        // Passing true includes inactive buttons, so a hidden panel is grouped too.
        foreach (var button in table.GetComponentsInChildren<RouletteButtonUI>(true))
        {
            var parent = button.transform.parent;
            // The native pointer identifies the parent even when separate wrapper objects refer to
            // it.
            nint parentPointer = parent != null ? parent.Pointer : IntPtr.Zero;
            var index = parentPointers.IndexOf(parentPointer);
            if (index < 0)
            {
                parentPointers.Add(parentPointer);
                groups.Add(new List<RouletteButtonUI>());
                index = groups.Count - 1;
            }

            groups[index].Add(button);
        }

        return groups;
    }

    private static List<RouletteButtonUI>? FindGroup(
        List<List<RouletteButtonUI>> groups,
        Func<List<RouletteButtonUI>, bool> match)
    {
        foreach (var group in groups)
        {
            if (match(group))
                return group;
        }

        return null;
    }

    private static bool IsColumnGroup(List<RouletteButtonUI> group)
    {
        foreach (var button in group)
        {
            // The game's bet type is read as BetKind by value, which relies on the two enums
            // sharing numbers.
            if (!ColumnRows.IsColumn((BetKind)button.betType))
                return false;
        }

        // An empty group never qualifies.
        return group.Count > 0;
    }

    private static bool IsNumberGroup(List<RouletteButtonUI> group)
    {
        foreach (var button in group)
        {
            // A group containing 0 or any non-NUMBER button is rejected.
            if (ColumnRows.ColumnOf(button.betNumber) is null
                || button.betType != RouletteBetType.NUMBER)
                return false;
        }

        return group.Count > 0;
    }
}
