namespace RouletteRevival.ChatBetting;

/// <summary>
/// The panel lines the board chat bets use, kept here so every writer agrees.
/// </summary>
public static class ChatLineFormat
{
    public const string SenderName = "Roulette";

    /// <summary>
    /// Example: Line("hi") gives "Roulette: hi".
    /// </summary>
    public static string Line(string text) => $"{SenderName}: {text}";

    /// <summary>
    /// The line as a system message's text, with <see cref="HideRest"/> after
    /// it so anything the game appends is not drawn.
    /// </summary>
    public static string InSystemTemplate(string text) => $"{Line(text)}{HideRest}";

    /// <summary>
    /// Markup that draws the rest of the text at size zero, so it shows as nothing.
    /// </summary>
    public const string HideRest = "<size=0>";
}
