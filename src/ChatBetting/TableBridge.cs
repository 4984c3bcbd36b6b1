using Il2Cpp;
using UnityEngine;

namespace RouletteRevival.ChatBetting;

/// <remarks>
/// The host-side seam between chat bets and the game's table. Payouts are
/// forwarded to the game's own RouletteTable.IsWinningBet / CalculatePayout.
/// </remarks>
public static class TableBridge
{
    /// <summary>
    /// Price of one bet step when no arcade Big Wheel with a spin cost is found.
    /// </summary>
    public const long DefaultChargeUnit = 5000L;

    /// <summary>
    /// If a scene holds more than one table, any one of them may be returned.
    /// </summary>
    public static RouletteTableNetworked? FindTable() => UnityEngine.Object.FindObjectOfType<RouletteTableNetworked>();

    /// <summary>Whether the wheel is mid-spin, so bets must wait.</summary>
    public static bool IsSpinning()
    {
        var spinner = UnityEngine.Object.FindObjectOfType<RouletteSpinner>();
        // No spinner counts as not spinning.
        return spinner != null && spinner.IsSpinning;
    }

    /// <summary>
    /// What one repeat of a bet costs, in the same currency as winnings: the
    /// arcade Big Wheel's per-spin price in this scene, or the fallback when
    /// there is none.
    /// </summary>
    public static long ChargeUnit()
    {
        var wheel = UnityEngine.Object.FindObjectOfType<ArcadeWheelSpinInteractable>();
        // A cost of zero or less also falls back to the default.
        return wheel != null && wheel.costOfSpin > 0 ? wheel.costOfSpin : DefaultChargeUnit;
    }

    /// <summary>
    /// What a winning <paramref name="bet"/> pays, winnings included and
    /// stake included; losing bets pay zero. Derived from the game's own
    /// payout tables rather than a copy that could drift.
    /// </summary>
    public static long ReturnFor(PlacedBet bet, int result)
    {
        var game = ToGameBet(bet);
        // CalculatePayout is asked only for winning bets, and losing bets return 0.
        return RouletteTable.IsWinningBet(game, result) ? RouletteTable.CalculatePayout(game) : 0;
    }

    /// <summary>Maps the game-free spot onto the game's bet record.</summary>
    internal static RouletteTable.RouletteBet ToGameBet(PlacedBet bet)
        => new((RouletteBetType)bet.Spot.Kind, bet.Spot.Number, bet.Amount);
}
