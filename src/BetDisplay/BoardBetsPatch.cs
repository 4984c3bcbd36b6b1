/*
 * Runs after the host reads a player's bet-list command. It passes the table and the sender's
 * player object id to TableBetDisplay.AbsorbBoardBets. Any exception is logged as a warning rather
 * than thrown out of the patched call.
 */
using System;
using HarmonyLib;
using Il2Cpp;
using Il2CppFishNet.Connection;
using MelonLoader;

namespace RouletteRevival.BetDisplay;

/// <summary>
/// After a player's board bets reach the host, folds them into the table's
/// combined chip display.
/// </summary>
[HarmonyPatch(typeof(RouletteTableNetworked), nameof(RouletteTableNetworked.RpcReader___Cmd_SetBetList___2449647308))]
internal static class BoardBetsPatch
{
    private static void Postfix(RouletteTableNetworked __instance, NetworkConnection conn)
    {
        try
        {
            if (!RouletteRevival.Spawning.RouletteTableSpawner.IsHosting || conn == null)
            {
                return;
            }

            var first = conn.FirstObject;
            // A connection with no first object or no PlayerControl still has its bets absorbed,
            // with a null id.
            var sender = first != null ? first.GetComponent<PlayerControl>() : null;
            TableBetDisplay.AbsorbBoardBets(__instance, sender != null ? sender.ObjectId : (int?)null);
        }
        catch (Exception e)
        {
            Melon<RouletteRevivalMod>.Logger.Warning("Combining table chips failed; the game's own display stays: " + e.Message);
        }
    }
}
