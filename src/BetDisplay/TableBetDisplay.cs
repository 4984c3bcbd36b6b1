using System.Collections.Generic;
using System.Linq;
using Il2Cpp;
using RouletteRevival.ChatBetting;

namespace RouletteRevival.BetDisplay;

/// <summary>
/// The host's chip display: a table's <c>sync_PlayerBets</c> shows every player's chat bets and board
/// bets together, summed by spot. Bets kept for one table are dropped when another table is passed.
/// </summary>
public static class TableBetDisplay
{
    private static readonly Dictionary<int, IReadOnlyList<PlacedBet>> ChatBets = new();
    private static readonly Dictionary<int, IReadOnlyList<PlacedBet>> BoardBets = new();
    private static RouletteTableNetworked? _table;

    /// <summary>Records one player's chat bets (an empty list removes them) and rewrites the display.</summary>
    public static void SetChatBets(RouletteTableNetworked table, int playerId, IReadOnlyList<PlacedBet> bets)
    {
        UseTable(table);
        Record(ChatBets, playerId, bets);
        Write(table);
    }

    /// <summary>
    /// Takes the board bets the game has just written into the display as the sender's, then rewrites
    /// the display with everyone's. Without a sender the game's display stays as it is.
    /// </summary>
    public static void AbsorbBoardBets(RouletteTableNetworked table, int? senderId)
    {
        if (senderId is null) return;

        UseTable(table);
        var board = new List<PlacedBet>();
        for (var i = 0; i < table.sync_PlayerBets.Count; i++)
        {
            var bet = table.sync_PlayerBets[i];
            var kind = (BetKind)bet.betType;
            board.Add(new PlacedBet(kind == BetKind.Number ? BetSpot.ForNumber(bet.number) : BetSpot.Outside(kind), bet.amount));
        }

        Record(BoardBets, senderId.Value, board);
        Write(table);
    }

    /// <summary>A result arrived: forgets every bet and empties the display last written.</summary>
    public static void Clear()
    {
        ChatBets.Clear();
        BoardBets.Clear();
        if (_table != null) _table.sync_PlayerBets.Clear();
    }

    private static void UseTable(RouletteTableNetworked table)
    {
        if (_table != null && _table.Pointer == table.Pointer) return;

        ChatBets.Clear();
        BoardBets.Clear();
        _table = table;
    }

    private static void Record(Dictionary<int, IReadOnlyList<PlacedBet>> bets, int playerId, IReadOnlyList<PlacedBet> playerBets)
    {
        if (playerBets.Count == 0) bets.Remove(playerId);
        else bets[playerId] = playerBets;
    }

    private static void Write(RouletteTableNetworked table)
    {
        var combined = BetAggregation.SumBySpot(ChatBets.Values.Concat(BoardBets.Values));
        table.sync_PlayerBets.Clear();
        foreach (var bet in combined)
            table.sync_PlayerBets.Add(TableBridge.ToGameBet(bet));
    }
}
