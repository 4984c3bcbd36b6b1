using System;
using HarmonyLib;
using Il2Cpp;
using MelonLoader;
using RouletteRevival.BetDisplay;
using RouletteRevival.ChatBetting;
using RouletteRevival.Spawning;

namespace RouletteRevival.TableLock;

/// <summary>
/// The spinner's "is spinning" getter. While our table is locked the synced LastSpinNetworkTime sits far
/// in the future, so the stock getter would always read as spinning; with the mod the real spin state is
/// reported instead.
/// </summary>
[HarmonyPatch(typeof(RouletteSpinner), nameof(RouletteSpinner.IsSpinning), MethodType.Getter)]
internal static class IsSpinningPatch
{
    /// <summary>
    /// Static and never reset, so this message appears once per game session.
    /// </summary>
    private static bool _loggedLockSeen;

    private static void Postfix(RouletteSpinner __instance, ref bool __result)
    {
        try
        {
            // The synced value decides the override. __result is the stock answer that may be
            // replaced.
            var synced = __instance.sync_LastSpinNetworkTime.Value;
            // An unlocked spinner keeps the game's own answer; only the lock value switches to the
            // tracked real spin.
            if (SpinLockRules.IsLocked(synced))
            {
                if (!_loggedLockSeen)
                {
                    _loggedLockSeen = true;
                    Melon<RouletteRevivalMod>.Logger.Msg($"Table lock seen: games without the mod read spinning={__result}; this game uses the real state ({RealSpin.IsSpinning}).");
                }

                __result = RealSpin.IsSpinning;
            }
        }
        catch (Exception ex)
        {
            // After a failure __result is left as the game computed it.
            Melon<RouletteRevivalMod>.Logger.Warning($"Spin state check failed; using the game's value: {ex.Message}");
        }
    }
}

/// <summary>
/// When a spin result reaches the table, the real spin is tracked, the host clears the bet display and
/// chat bets are handed the result.
/// </summary>
[HarmonyPatch(typeof(RouletteTable), nameof(RouletteTable.OnSpin))]
internal static class SpinResultPatch
{
    private static void Postfix(int result, float spinTime)
    {
        try
        {
            // Every client's spin enters through this method, so every client knows the wheel is
            // actually moving (the spinner's network state stays locked on our table).
            RealSpin.Started(spinTime);
            // Only the host clears the bet display; clients still track the real spin above.
            if (RouletteTableSpawner.IsHosting)
                TableBetDisplay.Clear();

            var settings = RouletteRevivalMod.Settings;
            // The property pattern is false while Settings is still null.
            if (settings is { ChatBetting: true } && RouletteTableSpawner.IsHosting)
            {
                ChatBetService.Instance.OnSpin(result, spinTime);
            }
        }
        catch (Exception ex)
        {
            Melon<RouletteRevivalMod>.Logger.Error($"Spin result handling failed: {ex}");
        }
    }
}
