using RouletteRevival.ChatBetting;

namespace RouletteRevival.Hud;

/// <summary>
/// Which column a pocket number belongs to:
/// 1 4 7 ... 34 are column 1; 2 5 8 ... 35 column 2; 3 6 9 ... 36 column 3. Other numbers have none.
/// </summary>
public static class ColumnRows
{
    public static BetKind? ColumnOf(int number)
    {
        // 0 and anything outside 1..36 have no column.
        if (number is < 1 or > BetSpotParser.MaxNumber)
            return null;

        // Multiples of three give 0, so 36 falls to Column3.
        return (number % 3) switch
        {
            1 => BetKind.Column1,
            2 => BetKind.Column2,
            _ => BetKind.Column3,
        };
    }

    public static bool IsColumn(BetKind kind)
        => kind is BetKind.Column1 or BetKind.Column2 or BetKind.Column3;
}
