using System;

namespace RouletteRevival.ChatBetting;

/// <summary>What a roulette chat line asks the host to do.</summary>
public enum ChatCommandKind
{
    /// <summary>Place a chat bet.</summary>
    Bet,
    /// <summary>Take back your own chat bets.</summary>
    Clear,
    /// <summary>List your own chat bets.</summary>
    ListBets,
    /// <summary>Spin the wheel now.</summary>
    Spin,
    /// <summary>Show one page of <c>!help</c>.</summary>
    Help,
}

/// <summary>One parsed roulette chat command.</summary>
public sealed class ChatCommand : IEquatable<ChatCommand>
{
    /// <summary>
    /// Non-bet commands use the defaults. Help puts its page number in amount.
    /// </summary>
    public ChatCommand(ChatCommandKind kind, long amount = 0, BetSpot spot = default)
    {
        Kind = kind;
        Amount = amount;
        Spot = spot;
    }

    /// <summary>What was asked for.</summary>
    public ChatCommandKind Kind { get; }

    /// <summary>Chips to bet, or the help page to show for <see cref="ChatCommandKind.Help"/>.</summary>
    public long Amount { get; }

    /// <summary>Where to bet; unused otherwise.</summary>
    public BetSpot Spot { get; }

    public bool Equals(ChatCommand? other)
        => other is not null && Kind == other.Kind && Amount == other.Amount && Spot.Equals(other.Spot);

    public override bool Equals(object? obj) => Equals(obj as ChatCommand);

    /// <summary>
    /// Uses the same fields as Equals, so equal commands hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Kind, Amount, Spot);

    public override string ToString() => $"{Kind} {Spot} {Amount}";
}

public static class ChatCommandParser
{
    /// <summary>Highest page number <c>!help</c> accepts; pages past the last are shown as the last.</summary>
    public const int MaxHelpPage = 99;

    /// <summary>
    /// Parses a roulette chat line. Lines that are not roulette commands
    /// return false, so ordinary chat is never touched. Verbs are matched
    /// case-insensitively; arguments entered badly are not silently remapped.
    /// </summary>
    public static bool TryParse(string? message, out ChatCommand? command)
    {
        command = null;
        // After this check the split below always yields at least one part, so parts[0] is safe.
        if (string.IsNullOrWhiteSpace(message)) return false;

        // A null separator splits on any whitespace. Runs of spaces or tabs between arguments
        // count as one gap.
        var parts = message.Trim().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0].ToLowerInvariant())
        {
            case "!bet": return TryParseBet(parts, out command);
            // Extra words after these verbs make the line ordinary chat rather than a command.
            case "!clear" when parts.Length == 1: command = new ChatCommand(ChatCommandKind.Clear); break;
            case "!bets" when parts.Length == 1: command = new ChatCommand(ChatCommandKind.ListBets); break;
            case "!spin" when parts.Length == 1: command = new ChatCommand(ChatCommandKind.Spin); break;
            case "!help": return TryParseHelp(parts, out command);
        }

        // An unknown verb leaves command null, so the line is not treated as a command.
        return command is not null;
    }

    private static bool TryParseBet(string[] parts, out ChatCommand? command)
    {
        command = null;
        // Exactly verb, spot and amount. Anything else is ordinary chat.
        if (parts.Length != 3) return false;
        if (!BetSpotParser.TryParse(parts[1], out var spot)) return false;
        if (!AmountParser.TryParse(parts[2], out var amount)) return false;

        command = new ChatCommand(ChatCommandKind.Bet, amount, spot);
        return true;
    }

    /// <summary>Which help page a line asks for; <c>!help</c> alone is page one.</summary>
    private static bool TryParseHelp(string[] parts, out ChatCommand? command)
    {
        command = null;
        var page = 1;
        // page stays 1 for a bare !help. Out-of-range pages such as "!help 0" or "!help 100" make
        // the line ordinary chat.
        if (parts.Length > 2 || (parts.Length == 2 && !TryPositive(parts[1], MaxHelpPage, out page)))
        {
            return false;
        }

        command = new ChatCommand(ChatCommandKind.Help, amount: page);
        return true;
    }

    /// <summary>
    /// The invariant whole numbers 1..<paramref name="max"/>, and nothing else.
    /// </summary>
    private static bool TryPositive(string text, int max, out int value)
        => int.TryParse(text, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out value)
           && value > 0 && value <= max;
}
