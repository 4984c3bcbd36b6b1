using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace RouletteRevival.ChatBetting;

/// <summary>A single accepted stake on one spot.</summary>
public readonly record struct PlacedBet(BetSpot Spot, long Amount);

/// <summary>Why <see cref="BetLedger.TryAdd"/> turned a bet down; <see cref="None"/> when it was taken.</summary>
public enum BetRejection
{
    None,
    NotPositive,
    NotMultipleOfUnit,
    OverSpinLimit,
}

/// <summary>
/// Per-player bets queued for the next chat spin. Host memory only: unplaced bets die with a
/// restart, which matches unplaced on-screen chips. Held as an immutable snapshot that each
/// change replaces.
/// </summary>
public sealed class BetLedger
{
    /// <summary>
    /// A player key exists only while that player has at least one bet. TryAdd never stores an
    /// empty list and Clear removes the key, so IsEmpty means no bets at all.
    /// </summary>
    ImmutableDictionary<int, ImmutableList<PlacedBet>> _bets = ImmutableDictionary<int, ImmutableList<PlacedBet>>.Empty;

    /// <summary>True while nobody has queued a bet.</summary>
    public bool IsEmpty => _bets.IsEmpty;

    public IReadOnlyList<PlacedBet> BetsOf(int playerId) =>
        _bets.TryGetValue(playerId, out var bets) ? bets : ImmutableList<PlacedBet>.Empty;

    public long TotalOf(int playerId) => BetsOf(playerId).Sum(b => b.Amount);

    /// <summary>
    /// Queues a bet, topping up the player's stake on the same spot. Enforces the unit
    /// multiple and the per-spin total limit.
    /// </summary>
    public BetRejection TryAdd(int playerId, BetSpot spot, long amount, long unit, long maxPerSpin)
    {
        if (amount <= 0)
        {
            return BetRejection.NotPositive;
        }

        // Checking unit <= 0 first also keeps % from dividing by zero. With a unit of 100, 500
        // passes and 250 is rejected.
        if (unit <= 0 || amount % unit != 0)
        {
            return BetRejection.NotMultipleOfUnit;
        }

        // The limit covers the player's total across all spots. With 400,000 queued and a limit of
        // 500,000, a further 150,000 is rejected.
        if (TotalOf(playerId) + amount > maxPerSpin)
        {
            return BetRejection.OverSpinLimit;
        }

        ImmutableList<PlacedBet> current = _bets.TryGetValue(playerId, out var bets)
            ? bets
            : ImmutableList<PlacedBet>.Empty;

        // A repeat on the same spot tops up the existing stake, so each spot appears once per
        // player. Red 100 then red 200 gives one red bet of 300.
        int index = current.FindIndex(b => b.Spot.Equals(spot));
        ImmutableList<PlacedBet> updated = index >= 0
            ? current.SetItem(index, new PlacedBet(spot, current[index].Amount + amount))
            : current.Add(new PlacedBet(spot, amount));

        // This assignment is the only write. A rejected bet returns before it, leaving the
        // snapshot untouched.
        _bets = _bets.SetItem(playerId, updated);
        return BetRejection.None;
    }

    /// <summary>Removes every queued bet of the player; returns the total refunded.</summary>
    public long Clear(int playerId)
    {
        // A player with nothing queued gets 0 and no change.
        long total = TotalOf(playerId);
        _bets = _bets.Remove(playerId);
        return total;
    }

    /// <summary>Takes the whole wave and empties the queue, for one spin.</summary>
    public IReadOnlyDictionary<int, IReadOnlyList<PlacedBet>> TakeAll()
    {
        // The returned lists are the immutable ones, so bets added after this call never reach the
        // spin already taken.
        IReadOnlyDictionary<int, IReadOnlyList<PlacedBet>> taken =
            _bets.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<PlacedBet>)kv.Value);
        _bets = ImmutableDictionary<int, ImmutableList<PlacedBet>>.Empty;
        return taken;
    }

    /// <summary>Empties the queue without placing anything.</summary>
    public void Reset()
    {
        _bets = ImmutableDictionary<int, ImmutableList<PlacedBet>>.Empty;
    }
}
