using System;

namespace RouletteRevival.SpinDispatch;

/// <summary>
/// Timing contract between the locked spin dispatch (<see cref="SpinCommandPatch"/>) and the wheel's
/// OnSpin entry (<see cref="SpinResultTimingPatch"/>). Paired mods must share both halves.
/// </summary>
public static class SpinTiming
{
    /// <summary>
    /// Seconds added to the wheel spin time when a spin's result time is published.
    /// </summary>
    public const float ResultDelaySeconds = 0.25f;

    /// <summary>
    /// Absorbs float rounding between publisher and receiver. Only results within 0.01 s of the
    /// delayed time are restored.
    /// </summary>
    private const float Tolerance = 0.01f;

    /// <summary>
    /// The result time to publish for a wheel spin time: the wheel spin time plus
    /// <see cref="ResultDelaySeconds"/>.
    /// </summary>
    public static float DelayedResultTime(float wheelSpinTime) => wheelSpinTime + ResultDelaySeconds;

    /// <summary>
    /// The duration the wheel should use when entering its spinning state with the given received
    /// result time: the paired mod's published time (wheel spin time + <see cref="ResultDelaySeconds"/>)
    /// is shortened back to the wheel spin time. Any other received time is kept.
    /// </summary>
    public static float LocalResultTime(float received, float wheelSpinTime)
    {
        // With a wheel time of 5: receiving 5.25 or 5.26 returns 5, while receiving 5.3 or 5
        // returns the value unchanged.
        return Math.Abs(received - DelayedResultTime(wheelSpinTime)) <= Tolerance ? wheelSpinTime : received;
    }
}
