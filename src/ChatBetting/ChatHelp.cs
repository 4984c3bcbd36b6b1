using System;
using System.Collections.Generic;

namespace RouletteRevival.ChatBetting;

/// <summary>
/// Pure text. Every figure comes in as an argument.
/// </summary>
public static class ChatHelp
{
    /// <summary>How many help pages exist.</summary>
    public const int PageCount = 4;

    /// <summary>Most lines a help page has.</summary>
    public const int MaxLinesPerPage = 4;

    /// <summary>
    /// The lines for help <paramref name="page"/> (1-based), clamped into
    /// range. Figures are supplied, so this has no game types.
    /// </summary>
    public static IReadOnlyList<string> Page(int page, long chipUnit, long maxPerSpin)
    {
        // The parser allows pages up to 99, so pages 5 through 99 show page 4.
        page = Math.Clamp(page, 1, PageCount);
        // Page 3 shows the profit on a one-unit bet. With a unit of 5,000: a number +175,000, a
        // dozen +10,000, even money +5,000.
        return page switch
        {
            1 => new[]
            {
                $"Help 1/{PageCount}: !bet <spot> <amount>",
                "e.g. !bet 17 10k or !bet red 5k",
                $"Steps of {chipUnit:N0}, max {maxPerSpin:N0}/spin. More: !help 2",
            },
            2 => new[]
            {
                $"Help 2/{PageCount}: spots: 0-36 (one number)",
                "red, black, odd, even",
                "low (1-18), high (19-36)",
                "dozen1-3 (1-12/13-24/25-36), col1-3. !help 3",
            },
            3 => new[]
            {
                $"Help 3/{PageCount}: you win, on a {chipUnit:N0} bet:",
                $"a number: +{chipUnit * 35:N0} (35x)",
                $"a dozen or column: +{chipUnit * 2:N0} (2x)",
                $"red black odd even low high: +{chipUnit:N0}. !help 4",
            },
            _ => new[]
            {
                $"Help 4/{PageCount}: !bets shows your bets",
                "!clear takes your bets back",
                "!spin spins the wheel (needs a bet)",
            },
        };
    }
}
