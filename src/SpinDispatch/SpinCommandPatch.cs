using System;
using HarmonyLib;
using Il2Cpp;
using Il2CppFishNet;
using MelonLoader;
using RouletteRevival.TableLock;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RouletteRevival.SpinDispatch;

/// <summary>
/// Server-side spin dispatch replacement: the winning number is drawn uniformly, the spinner's synced spin
/// time is set to the current network time, the table is given the result with the delayed result time
/// and the wheel spin is sent to clients. The game's own dispatch is skipped unless the server, the table
/// or the time manager is not ready, or the replacement fails before it starts changing state.
/// </summary>
[HarmonyPatch(typeof(RouletteSpinner), "RpcLogic___Cmd_SpinRoulette___2166136261")]
internal static class SpinCommandPatch
{
    /// <summary>
    /// Range(0, 37) on ints excludes 37, so each pocket 0..36 has the same chance.
    /// </summary>
    private const int Pockets = 37;

    private static bool Prefix(RouletteSpinner __instance)
    {
        var fellBack = false;
        try
        {
            var table = __instance.rouletteTableNetworked;
            var timeManager = InstanceFinder.TimeManager;
            // Returning true runs the game's own dispatch when this is not the server or a needed
            // piece is missing.
            if (!__instance.IsServerInitialized || table == null || timeManager == null)
                return true;

            // Returning false also skips the game's method, so a repeat request during a roll is
            // dropped.
            if (__instance.IsSpinning)
                return false;                            // ignore a second spin mid-roll

            var spinTime = __instance.spinTime;
            var number = Random.Range(0, Pockets);

            // State changes from here on. If a later step throws, the catch returns false, so the
            // game cannot spin a second time.
            fellBack = true;
            // A real network time unlocks the table. On the host, TableLockEnforcer then sees a
            // positive non-lock value and locks it again.
            __instance.sync_LastSpinNetworkTime.Value = timeManager.TicksToTime(timeManager.Tick);
            table.Server_OnSpin(number, SpinTiming.DelayedResultTime(spinTime));
            __instance.Rpc_SpinWheel(spinTime, number, __instance.stopWheelBeforeEndMultiplier);
            // The host also tracks the delayed result time; RealSpin keeps whichever end is later.
            RealSpin.Started(SpinTiming.DelayedResultTime(spinTime));
            return false;
        }
        catch (Exception ex)
        {
            Melon<RouletteRevivalMod>.Logger.Error($"Spin dispatch failed{(fellBack ? "" : "; letting the game spin")}: {ex}");
            return !fellBack;
        }
    }
}
