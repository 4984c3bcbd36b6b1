using System.Collections.Generic;
using RouletteRevival.ChatBetting;

namespace RouletteRevival.BetDisplay;

/// <summary>
/// Combines bets that sit on the same spot into one entry.
/// </summary>
public static class BetAggregation
{
    /// <summary>
    /// Sums the amounts of bets that share a spot, across every supplied list.
    /// Accepts nested lists so a caller can pass its own chat bets and the
    /// game's networked board bets together without materialising a combined
    /// collection. Non-positive amounts are ignored; the result is ordered by
    /// spot kind then number, so the summary reads in table order.
    /// </summary>
    public static IReadOnlyList<PlacedBet> SumBySpot(IEnumerable<IReadOnlyList<PlacedBet>?>? betLists)
    {
        var totals = new Dictionary<BetSpot, long>();
        if (betLists is not null)
        {
            foreach (var list in betLists)
            {
                if (list is null) continue;
                foreach (var bet in list)
                {
                    // Zero and negative amounts are skipped, so they never create an entry.
                    if (bet.Amount <= 0) continue;
                    // BetSpot equality decides which bets merge. Null lists are skipped.
                    totals[bet.Spot] = (totals.TryGetValue(bet.Spot, out var sum) ? sum : 0) + bet.Amount;
                }
            }
        }

        var result = new List<PlacedBet>(totals.Count);
        foreach (var pair in totals)
        {
            result.Add(new PlacedBet(pair.Key, pair.Value));
        }

        // Dictionary order is unspecified, so this sort alone makes the output order stable.
        result.Sort((a, b) => CompareSpots(a, b));
        return result;
    }

    private static int CompareSpots(PlacedBet a, PlacedBet b)
    {
        // Kinds compare by their numeric enum value.
        var kind = ((int)a.Spot.Kind).CompareTo((int)b.Spot.Kind);
        return kind != 0 ? kind : a.Spot.Number.CompareTo(b.Spot.Number);
    }
}
