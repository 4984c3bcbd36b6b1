using System.Collections.Generic;
using Il2Cpp;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RouletteRevival.Hud;

/// <summary>
/// The betting HUD belonging to one roulette table: the interaction panel, the bet/total/payout
/// and odds text, and the increase, decrease and clear buttons.
///
/// Found under the table itself, so each table binds its own HUD.
/// </summary>
public sealed class RouletteHudParts
{
    /// <summary>
    /// Private, so instances come only from TryFind, and each one has every text and button part
    /// set.
    /// </summary>
    RouletteHudParts(GameObject panel, GameObject firstSelectable,
        TMP_Text betAmount, TMP_Text totalBet, TMP_Text maxWin, TMP_Text odds,
        Button increase, Button decrease, Button clear)
    {
        Panel = panel;
        FirstSelectable = firstSelectable;
        BetAmountText = betAmount;
        TotalBetText = totalBet;
        MaxWinText = maxWin;
        OddsText = odds;
        IncreaseButton = increase;
        DecreaseButton = decrease;
        ClearButton = clear;
    }

    /// <summary>The interaction panel. This object is what the game toggles to open the menu.</summary>
    public GameObject Panel { get; }

    /// <summary>Preselected button, so a gamepad can drive the menu. May be null.</summary>
    public GameObject FirstSelectable { get; }

    public TMP_Text BetAmountText { get; }
    public TMP_Text TotalBetText { get; }
    public TMP_Text MaxWinText { get; }
    public TMP_Text OddsText { get; }
    public Button IncreaseButton { get; }
    public Button DecreaseButton { get; }
    public Button ClearButton { get; }

    /// <summary>
    /// Every part of the HUD found under <paramref name="table"/>, or why one wasn't found.
    /// A table missing any part shows no betting HUD at all rather than one with dead buttons.
    /// </summary>
    public static bool TryFind(RouletteTable table, out RouletteHudParts parts, out IReadOnlyList<string> missing)
    {
        Transform root = table.transform;

        // Every path is checked first, so each Find below returns an object, and .gameObject or
        // GetComponent never runs on a null transform.
        missing = HudPaths.FindMissing(path => root.Find(path) != null);
        // parts stays null on every false return.
        parts = null;

        if (missing.Count > 0)
        {
            return false;
        }

        // The first chip tile on the canvas is the preselected button; a table without one still binds.
        Transform canvas = root.Find(HudPaths.Canvas);
        // includeInactive is true, so a chip under a hidden object is still found. The first one
        // in hierarchy order wins.
        RouletteButtonUI chip = canvas.GetComponentInChildren<RouletteButtonUI>(true);

        var found = new RouletteHudParts(
            root.Find(HudPaths.Panel).gameObject,
            chip == null ? null : chip.gameObject,
            root.Find(HudPaths.BetAmountText).GetComponent<TMP_Text>(),
            root.Find(HudPaths.TotalBetText).GetComponent<TMP_Text>(),
            root.Find(HudPaths.MaxWinText).GetComponent<TMP_Text>(),
            root.Find(HudPaths.OddsText).GetComponent<TMP_Text>(),
            root.Find(HudPaths.IncreaseBetButton).GetComponent<Button>(),
            root.Find(HudPaths.DecreaseBetButton).GetComponent<Button>(),
            root.Find(HudPaths.ClearBetsButton).GetComponent<Button>());

        // An object can exist at the path yet lack its TMP_Text or Button component. GetComponent
        // then yields null, which this catches.
        if (!found.HasAllComponents)
        {
            // Replaces the path list with one general reason, since which component was absent
            // isn't tracked.
            missing = new[] { "a text or button component on the HUD objects" };
            return false;
        }

        parts = found;
        return true;
    }

    bool HasAllComponents =>
        BetAmountText != null && TotalBetText != null && MaxWinText != null && OddsText != null &&
        IncreaseButton != null && DecreaseButton != null && ClearButton != null;
}
