using System;
using System.Collections.Generic;
using System.Globalization;

namespace RouletteRevival.ChatBetting;

/// <summary>What a chat bet can stake on: one number (0-36) or an outside spot.</summary>
public enum BetKind
{
    /// <summary>
    /// The only kind whose Number means anything. Every other kind carries OutsideNumber.
    /// </summary>
    Number,
    Red,
    Black,
    Odd,
    Even,
    LowHalf,
    HighHalf,
    Dozen1,
    Dozen2,
    Dozen3,
    Column1,
    Column2,
    Column3,
}

/// <summary>One spot a player can bet on.</summary>
public readonly record struct BetSpot(BetKind Kind, int Number)
{
    /// <summary>Number carried by outside spots; they need none.</summary>
    public const int OutsideNumber = -1;

    /// <summary>
    /// No range check here. BetSpotParser.TryParse is what keeps a chat bet's number within 0-36.
    /// </summary>
    public static BetSpot ForNumber(int number) => new(BetKind.Number, number);

    /// <summary>
    /// Outside spots always carry -1, so two parsed "red" bets compare equal and top up one ledger
    /// entry.
    /// </summary>
    public static BetSpot Outside(BetKind kind) => new(kind, OutsideNumber);

    /// <summary>
    /// The default arm gives a kind without its own label the enum name instead of throwing.
    /// </summary>
    public override string ToString() => Kind switch
    {
        BetKind.Number => Number.ToString(CultureInfo.InvariantCulture),
        BetKind.Red => "red",
        BetKind.Black => "black",
        BetKind.Odd => "odd",
        BetKind.Even => "even",
        BetKind.LowHalf => "1-18",
        BetKind.HighHalf => "19-36",
        BetKind.Dozen1 => "1st 12",
        BetKind.Dozen2 => "2nd 12",
        BetKind.Dozen3 => "3rd 12",
        BetKind.Column1 => "column 1",
        BetKind.Column2 => "column 2",
        BetKind.Column3 => "column 3",
        _ => Kind.ToString(),
    };
}

/// <summary>Parses the spot a chat bet names: a number <c>0</c>-<c>36</c> or an outside word.</summary>
public static class BetSpotParser
{
    /// <summary>Highest numbered pocket.</summary>
    public const int MaxNumber = 36;

    /// <summary>
    /// OrdinalIgnoreCase lets "RED" and "Red" match. Aliases map to one kind, so "low" and "1-18"
    /// top up the same stake.
    /// </summary>
    static readonly IReadOnlyDictionary<string, BetKind> Names =
        new Dictionary<string, BetKind>(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = BetKind.Red,
            ["black"] = BetKind.Black,
            ["odd"] = BetKind.Odd,
            ["even"] = BetKind.Even,
            ["low"] = BetKind.LowHalf,
            ["1-18"] = BetKind.LowHalf,
            ["high"] = BetKind.HighHalf,
            ["19-36"] = BetKind.HighHalf,
            ["1st12"] = BetKind.Dozen1,
            ["dozen1"] = BetKind.Dozen1,
            ["2nd12"] = BetKind.Dozen2,
            ["dozen2"] = BetKind.Dozen2,
            ["3rd12"] = BetKind.Dozen3,
            ["dozen3"] = BetKind.Dozen3,
            ["col1"] = BetKind.Column1,
            ["column1"] = BetKind.Column1,
            ["col2"] = BetKind.Column2,
            ["column2"] = BetKind.Column2,
            ["col3"] = BetKind.Column3,
            ["column3"] = BetKind.Column3,
        };

    /// <summary>
    /// True for a known spot. Numbers 0-36 match; outside words match case-insensitively.
    /// </summary>
    public static bool TryParse(string text, out BetSpot spot)
    {
        spot = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        string t = text.Trim();

        // NumberStyles.None rejects signs, spaces and separators, so "1-18" falls through to the
        // word table. "0" is one character long and still names the zero pocket.
        if (int.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out int number))
        {
            // Only the plain form names a pocket, so a stray "007" is not one.
            if (number > MaxNumber || (t.Length > 1 && t[0] == '0'))
            {
                return false;
            }

            spot = BetSpot.ForNumber(number);
            return true;
        }

        if (Names.TryGetValue(t, out BetKind kind))
        {
            spot = BetSpot.Outside(kind);
            return true;
        }

        return false;
    }
}
