/*
 * Decides whether a GameObject name is the roulette prefab root, ignoring a Unity "(Clone)" suffix
 * and surrounding whitespace.
 */
namespace RouletteRevival.Spawning;

public static class PrefabNames
{
    /// <summary>
    /// The name of the roulette table prefab root.
    /// </summary>
    public const string RouletteSetup = "Roulette Setup";

    public static bool IsRouletteSetup(string? name)
    {
        if (string.IsNullOrEmpty(name))
            return false;

        // Only one trailing "(Clone)" is removed. For example, "Roulette Setup (Clone)" becomes
        // "Roulette Setup ", which the trim then turns into a match.
        var trimmed = name.EndsWith("(Clone)", System.StringComparison.Ordinal)
            ? name[..^"(Clone)".Length]
            : name;
        return trimmed.Trim().Equals(RouletteSetup, System.StringComparison.Ordinal);
    }
}
