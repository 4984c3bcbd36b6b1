using System.Globalization;

namespace RouletteRevival.ChatBetting;

/// <summary>Parses chat-typed amounts like <c>1000</c>, <c>10k</c>, or <c>1.5m</c>.</summary>
public static class AmountParser
{
    /// <summary>Largest stake one typed amount can name.</summary>
    public const long MaxAmount = 1_000_000_000;

    /// <summary>
    /// True for a positive whole number. <c>10k</c> multiplies by 1,000 and <c>1.5m</c> by
    /// 1,000,000; comma separators are ignored and suffixes match in either case.
    /// </summary>
    public static bool TryParse(string text, out long amount)
    {
        amount = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // Commas are removed wherever they sit, so "1,0,0" reads as 100. Lower-casing lets "K" and
        // "M" match.
        string t = text.Trim().Replace(",", string.Empty).ToLowerInvariant();

        long multiplier = 1;
        if (t.EndsWith("k"))
        {
            multiplier = 1_000;
            t = t[..^1];
        }
        else if (t.EndsWith("m"))
        {
            multiplier = 1_000_000;
            t = t[..^1];
        }

        // AllowDecimalPoint alone rejects signs, exponents and inner spaces. "1.5" with "m" gives
        // 1,500,000, while "1.2345k" gives 1,234.5 and fails the whole-number test below. A value
        // above MaxAmount fails before the multiplication, which could overflow decimal.
        if (!decimal.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal value)
            || value > MaxAmount)
        {
            return false;
        }

        decimal result = value * multiplier;
        if (result <= 0 || result > MaxAmount || result != decimal.Truncate(result))
        {
            return false;
        }

        // The cast is exact: result is whole and no larger than MaxAmount.
        amount = (long)result;
        return true;
    }
}
