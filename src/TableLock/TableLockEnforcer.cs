using Il2Cpp;
using MelonLoader;
using RouletteRevival.BetDisplay;
using RouletteRevival.ChatBetting;
using RouletteRevival.Spawning;
using UnityEngine;

namespace RouletteRevival.TableLock;

/// <summary>
/// Keeps our table locked for players without the mod: their spinner reports spinning forever, so they
/// interact through chat (<c>!bet</c>, <c>!spin</c>). Re-applied whenever the synced value is no longer
/// the lock value.
/// </summary>
public sealed class TableLockEnforcer
{
    private const float SearchIntervalSeconds = 1f;

    private static MelonLogger.Instance Log => Melon<RouletteRevivalMod>.Logger;

    private RouletteSpinner? _spinner;
    private float _nextSearch;
    private bool _loggedLock;

    /// <summary>
    /// Called each frame, only on the host and only when BlockTableWithoutMod is on.
    /// </summary>
    public void Tick()
    {
        var spinner = FindSpinner();
        if (spinner == null)
        {
            // Clearing the flag lets the lock message log again once a spinner is found after one
            // disappears.
            _loggedLock = false;
            return;
        }

        var synced = spinner.sync_LastSpinNetworkTime;
        // Already locked, so nothing is rewritten and the synced value is not touched every frame.
        if (SpinLockRules.IsLocked(synced.Value))
            return;

        // A positive value that is not the lock value means a spin really happened, so track it as
        // a real spin before locking again.
        if (synced.Value > 0)
        {
            // The tracked spin lasts the wheel's spinTime, counted from the frame the host noticed
            // the change.
            RealSpin.Started(spinner.spinTime);
        }

        // A value of 0 or below is overwritten with the lock without tracking a spin.
        synced.Value = SpinLockRules.LockedSpinTime;

        if (!_loggedLock)
        {
            _loggedLock = true;
            Log.Msg("Table locked for players without the mod (they bet with !bet and spin with !spin).");
        }
    }

    private RouletteSpinner? FindSpinner()
    {
        // Unity's null check also treats a destroyed spinner as missing, so a replaced table is
        // searched for again.
        if (_spinner != null)
            return _spinner;
        // While no spinner exists, FindObjectOfType scans the scene at most once per
        // SearchIntervalSeconds.
        if (Time.unscaledTime < _nextSearch)
            return null;

        _nextSearch = Time.unscaledTime + SearchIntervalSeconds;
        _spinner = UnityEngine.Object.FindObjectOfType<RouletteSpinner>();
        return _spinner;
    }
}
