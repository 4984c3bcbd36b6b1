namespace RouletteRevival.TableLock;

/// <summary>
/// Tracks whether the wheel is ACTUALLY spinning, independent of the synced spinner state: while our table
/// is locked, the network spinner always reports spinning, so the real state is derived from the spin
/// duration of the most recent result seen (when several are seen, the later end wins).
/// </summary>
public static class RealSpin
{
    /// <summary>
    /// Uses UnityEngine.Time.unscaledTime. A value of 0 means no spin is tracked.
    /// </summary>
    private static float _endsAt;

    /// <summary>
    /// Whether the wheel is physically spinning right now (the locked network state notwithstanding).
    /// </summary>
    public static bool IsSpinning => SpinLockRules.IsRealSpinActive(_endsAt, UnityEngine.Time.unscaledTime);

    /// <summary>
    /// A spin result was seen: the wheel is spinning for <paramref name="spinTime"/> from now.
    /// </summary>
    public static void Started(float spinTime)
    {
        var end = UnityEngine.Time.unscaledTime + spinTime;
        // The later end wins. Started(5) at t=10 followed by Started(2) at t=11 keeps 15, not 13.
        if (end > _endsAt)
            _endsAt = end;
    }

    /// <summary>
    /// Forgets any tracked spin.
    /// </summary>
    public static void Reset()
    {
        _endsAt = 0f;
    }
}
