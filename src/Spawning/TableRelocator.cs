using System;
using Il2Cpp;
using MelonLoader;
using RouletteRevival.Config;
using RouletteRevival.Placement;
using UnityEngine;

namespace RouletteRevival.Spawning;

/// <summary>
/// Moves the roulette table to a spot in front of the local (host) player and persists it. Used by the
/// runtime hotkey.
/// </summary>
public sealed class TableRelocator
{
    private readonly RouletteTableSpawner _spawner;
    private readonly RouletteSettings _settings;

    public TableRelocator(RouletteTableSpawner spawner, RouletteSettings settings)
    {
        _spawner = spawner ?? throw new ArgumentNullException(nameof(spawner));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    private static MelonLogger.Instance Log => Melon<RouletteRevivalMod>.Logger;

    /// <summary>
    /// The player check comes first, so someone outside a lobby gets the join message rather than
    /// the host message.
    /// </summary>
    public void RelocateToLocalPlayer()
    {
        var player = PlayerControl.LocalPlayerInstance;
        if (player == null)
        {
            Log.Msg("Join or host a lobby before moving the roulette table.");
            return;
        }

        if (!RouletteTableSpawner.IsHosting)
        {
            Log.Msg("Only the lobby host can move the roulette table.");
            return;
        }

        var position = player.transform.position;
        // The pose is placed 2.5 in front of the player, then dropped onto ground found near the
        // player's height.
        var pose = GroundSnapper.Snap(PlacementMath.InFrontOf(position.x, position.y, position.z, ViewYaw(player)));
        // Rejects NaN, infinite or beyond-10000 coordinates before anything is despawned.
        if (!pose.IsValid)
        {
            Log.Warning($"Can't place the roulette table at {pose}; move somewhere else on the map and try again.");
            return;
        }

        if (_spawner.Relocate(pose))
        {
            // The pose is saved only after a successful spawn, so a failed move leaves the stored
            // spot unchanged.
            _settings.SaveCustomPose(pose);
            Log.Msg($"Roulette table moved to {pose} and saved.");
        }
    }

    private static float ViewYaw(PlayerControl player)
    {
        // The camera faces where the player is looking, which is what "in front" should mean. Flattened so
        // looking up or down does not tilt the yaw.
        var camera = Camera.main;
        var forward = camera != null ? camera.transform.forward : player.transform.forward;
        var flat = new Vector3(forward.x, 0f, forward.z);
        // Looking almost straight up or down leaves a near-zero flat vector with no usable
        // direction, so the player's own yaw is used.
        if (flat.sqrMagnitude < 0.0001f)
            return player.transform.eulerAngles.y;
        return Quaternion.LookRotation(flat).eulerAngles.y;
    }
}
