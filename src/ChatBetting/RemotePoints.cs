using System;
using Il2Cpp;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using UnityEngine;

namespace RouletteRevival.ChatBetting;

/// <summary>
/// Points moved on a remote player's behalf, through the game's own calls,
/// aimed at the target's own copies of the networked objects.
/// </summary>
public static class RemotePoints
{
    /// <summary>
    /// Mini-game placement passed to the game's AddPoints call for a payout.
    /// </summary>
    private const int PayoutPlacement = 1;

    /// <summary>Reward argument passed when spending a spin's cost.</summary>
    private const float NoTicketReward = 0f;

    /// <summary>
    /// Hands points to a remote player. Must be on the server.
    /// </summary>
    public static bool TryPay(NetworkConnection player, int points, out string error)
    {
        var controller = FindHideSeekController(player);
        if (controller == null)
        {
            error = "the player's object has no PlayerHideSeekController";
            return false;
        }

        // A target RPC aimed at this player, so the points are added on their own client.
        controller.Target_AddPoints(player, PayoutPlacement, points);

        error = null;
        return true;
    }

    /// <summary>
    /// The game's points call takes an int, so larger totals are handed out
    /// in int-sized chunks until everything is paid.
    /// </summary>
    public static bool TryPayTotal(NetworkConnection player, long points, out string error)
    {
        // Zero or negative totals return true without paying anything.
        error = null;

        var remaining = points;
        while (remaining > 0)
        {
            // Example: 5,000,000,000 is paid as 2,147,483,647 + 2,147,483,647 + 705,032,706.
            var chunk = (int)Math.Min(remaining, int.MaxValue);
            if (!TryPay(player, chunk, out error))
            {
                // Chunks already paid stay paid. error comes from the failing TryPay.
                return false;
            }

            remaining -= chunk;
        }

        return true;
    }

    /// <summary>
    /// Charges a player by spending the arcade Big Wheel's spin cost once per
    /// step, through the wheel found in this scene.
    /// </summary>
    public static bool TryChargeSpinCosts(NetworkConnection player, long times, out string error)
    {
        // With no wheel nothing is charged at all, even though ChargeUnit falls back to its
        // default.
        var wheel = UnityEngine.Object.FindObjectOfType<ArcadeWheelSpinInteractable>();
        if (wheel == null)
        {
            error = "no arcade Big Wheel in this scene";
            return false;
        }

        for (long i = 0; i < times; i++)
        {
            // Each call spends the wheel's own cost once on the target's client.
            wheel.Target_SpendPoints(player, NoTicketReward);
        }

        error = null;
        return true;
    }

    private static PlayerHideSeekController? FindHideSeekController(NetworkConnection player)
    {
        // Look on the player's own object first, then on any controller the
        // connection owns.
        var obj = player.FirstObject;
        if (obj != null)
        {
            // true includes inactive children.
            var local = obj.GetComponentInChildren<PlayerHideSeekController>(true);
            if (local != null) return local;
        }

        foreach (var candidate in UnityEngine.Object.FindObjectsOfType<PlayerHideSeekController>())
        {
            // Fallback for when the player's own object has no controller: matched by client id.
            if (candidate.Owner != null && candidate.Owner.ClientId == player.ClientId)
            {
                return candidate;
            }
        }

        return null;
    }
}
