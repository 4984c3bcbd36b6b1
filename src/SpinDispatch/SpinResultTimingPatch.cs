using System;
using HarmonyLib;
using Il2Cpp;
using MelonLoader;
using UnityEngine;

namespace RouletteRevival.SpinDispatch;

/// <summary>
/// Pairs with <see cref="SpinCommandPatch"/>: a result time published with the delay from
/// <see cref="SpinTiming"/> is turned back into the wheel's own spin time when it enters
/// <see cref="RouletteTable.OnSpin"/>; any other received time is kept.
/// </summary>
[HarmonyPatch(typeof(RouletteTable), nameof(RouletteTable.OnSpin))]
internal static class SpinResultTimingPatch
{
    /// <summary>
    /// Through ref, the restored duration replaces the argument that OnSpin itself receives.
    /// </summary>
    private static void Prefix(RouletteTable __instance, ref float spinTime)
    {
        try
        {
            var spinner = __instance.spinner;
            // Without a spinner there is no wheel time to compare, so the received time stays
            // unchanged.
            if (spinner != null)
                spinTime = SpinTiming.LocalResultTime(spinTime, spinner.spinTime);
        }
        catch (Exception ex)
        {
            Melon<RouletteRevivalMod>.Logger.Warning($"Spin result timing check failed; using the received time: {ex.Message}");
        }
    }
}
