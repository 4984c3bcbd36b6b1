using System;
using System.Globalization;

namespace RouletteRevival.Input;

/// <summary>
/// Parses the relocate-hotkey setting. Kept free of Unity types so it can be unit tested plainly.
/// </summary>
public static class HotkeyParser
{
    public const int MinFunctionKey = 1;

    public const int MaxFunctionKey = 12;

    /// <summary>
    /// Parses "F1" through "F12", case-insensitive, surrounding whitespace allowed. Rejects everything
    /// else, so a bad setting cannot throw on the main thread.
    /// </summary>
    public static bool TryParseFunctionKey(string? text, out int number)
    {
        // number is 0 on every false return.
        number = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var trimmed = text.Trim();
        if (trimmed.Length < 2 || char.ToUpperInvariant(trimmed[0]) != 'F')
            return false;

        // Digits only: no sign, whitespace or separators after the F.
        if (!int.TryParse(trimmed.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out var parsed))
            return false;

        // Keeps number within 1..12, the only values HotkeyReader maps to keys.
        if (parsed is < MinFunctionKey or > MaxFunctionKey)
            return false;

        number = parsed;
        return true;
    }
}
