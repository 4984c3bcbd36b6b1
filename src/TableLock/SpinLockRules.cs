namespace RouletteRevival.TableLock;

/// <summary>
/// The roulette spinner's network spin state.
///
/// <para>
/// LOCKED while our table is active: the synced value is set far beyond any real network time, so the
/// spinner reads as spinning for players without the mod.
/// </para>
///
/// <para>
/// NOT LOCKED otherwise: the value is the network time of the last real spin.
/// </para>
/// </summary>
public static class SpinLockRules
{
    /// <summary>
    /// The synced spin time written to lock the table.
    /// </summary>
    public const double LockedSpinTime = 1e12;

    /// <summary>
    /// Any synced spin time at or above this is the locked state.
    /// </summary>
    public const double LockThreshold = 1e11;

    /// <summary>
    /// Whether the synced spin state is the "spinning forever" lock value.
    /// </summary>
    public static bool IsLocked(double lastSpinNetworkTime) => lastSpinNetworkTime >= LockThreshold;

    /// <summary>
    /// Whether a locally seen spin still rolls at <paramref name="now"/>.
    /// Both values are on the client's unscaled clock (<see cref="RealSpin.Started"/> uses the same
    /// clock <see cref="UnityEngine.Time.unscaledTime"/> reports).
    /// </summary>
    public static bool IsRealSpinActive(float spinEndsAt, float now) => now < spinEndsAt;
}
