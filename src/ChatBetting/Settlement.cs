using System;
using System.Collections.Generic;
using System.Linq;

namespace RouletteRevival.ChatBetting;

/// <summary>
/// One player's outcome for a spin.
/// </summary>
/// <param name="staked">Total chips they had out.</param>
/// <param name="returned">Total chips handed back, winnings included.</param>
/// <param name="chargeUnit">Currency charged in <see cref="ChargeCount"/> steps.</param>
public readonly struct SettlementResult(long staked, long returned, long chargeUnit)
{
    public long Staked { get; } = staked;
    public long Returned { get; } = returned;
    /// <summary>
    /// Example: with a unit of 5,000 and Net -12,000, ChargeCount is 3, so 15,000 is spent. Losses
    /// round up to whole steps.
    /// </summary>
    public long ChargeUnit { get; } = chargeUnit;

    /// <summary>Positive when the player is up, negative when they lost.</summary>
    public long Net => Returned - Staked;

    /// <summary>Points to award; zero when nothing is due.</summary>
    public long PayAmount => Net > 0 ? Net : 0;

    /// <summary>
    /// Whole charge steps taken on a loss, rounded up. Zero on a win or when
    /// there is no charge unit.
    /// </summary>
    public long ChargeCount => Net >= 0 || ChargeUnit <= 0 ? 0 : (-Net + ChargeUnit - 1) / ChargeUnit;
}

/// <summary>
/// How a player's ledger is settled. All game-free so it is unit-testable;
/// the adapter turns the result into money.
/// </summary>
public static class Settlement
{
    public static SettlementResult Settle(IReadOnlyList<PlacedBet> bets, Func<PlacedBet, long> returnFor, long chargeUnit)
    {
        if (bets is null) throw new ArgumentNullException(nameof(bets));
        if (returnFor is null) throw new ArgumentNullException(nameof(returnFor));

        // LINQ's long Sum is checked, so an overflowing total throws instead of wrapping.
        long staked = bets.Sum(b => b.Amount);
        // Returns include the stake, so Net is pure profit or loss. An empty list settles to zero.
        long returned = bets.Sum(returnFor);
        return new SettlementResult(staked, returned, chargeUnit);
    }
}
