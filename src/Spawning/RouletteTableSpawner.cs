/*
 * Spawns the roulette table on the host through a per-frame Tick. When the server is not started,
 * Tick resets the session. Otherwise it waits for the local player and a two-second unscaled
 * delay, and it backs off if any RouletteTable already exists. If none exists, it spawns the
 * prefab at the ground-snapped configured pose. A found table or a failed spawn stops further
 * attempts until the server stops. Relocate despawns the tracked instance and spawns at the given
 * pose without snapping it. SpawnAt is shared by both paths.
 */
using Il2Cpp;
using Il2CppFishNet;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Managing;
using Il2CppFishNet.Object;
using MelonLoader;
using RouletteRevival.Placement;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace RouletteRevival.Spawning;

/// <summary>
/// Spawns the roulette table on the lobby host once the local player is in the world, and moves it when
/// asked to.
/// </summary>
public sealed class RouletteTableSpawner
{
    private const float SpawnDelaySeconds = 2f;

    private static MelonLogger.Instance Log => Melon<RouletteRevivalMod>.Logger;

    /// <summary>
    /// The instance this spawner created. It is null before a spawn, after a failed spawn and after
    /// a reset.
    /// </summary>
    private GameObject? _spawned;
    /// <summary>
    /// Set when an existing table is found or a spawn fails. It blocks further Tick attempts until
    /// ResetSession runs.
    /// </summary>
    private bool _gaveUpThisSession;
    /// <summary>
    /// A value of -1 means the delay has not started. Otherwise it holds the unscaled time at which
    /// the local player was first seen.
    /// </summary>
    private float _readySince = -1f;

    public static bool IsHosting
    {
        get
        {
            var manager = InstanceFinder.NetworkManager;
            return manager != null && manager.IsServerStarted;
        }
    }

    public void Tick(TablePose configuredPose)
    {
        var networkManager = InstanceFinder.NetworkManager;
        if (networkManager == null || !networkManager.IsServerStarted)
        {
            // Leaving the hosting state clears all session state, so the next hosted session waits
            // and spawns again. The old instance is not despawned here.
            ResetSession();
            return;
        }

        if (_gaveUpThisSession || _spawned != null)
            return;

        if (PlayerControl.LocalPlayerInstance == null)
        {
            // If the local player disappears, the delay starts over once the player returns.
            _readySince = -1f;
            return;
        }

        // Give the world a moment to settle after joining.
        if (_readySince < 0f)
        {
            // For example, if the player is first seen at 10.0 s, the first spawn attempt happens
            // on the first frame at or after 12.0 s.
            _readySince = Time.unscaledTime;
            return;
        }
        if (Time.unscaledTime - _readySince < SpawnDelaySeconds)
            return;

        // This counts any active RouletteTable, not only the one this spawner made.
        if (UnityEngine.Object.FindObjectOfType<RouletteTable>() != null)
        {
            Log.Msg("A roulette table already exists in this world; not spawning another.");
            _gaveUpThisSession = true;
            return;
        }

        _spawned = SpawnAt(networkManager, GroundSnapper.Snap(configuredPose));
        // A null result, such as a missing prefab, stops retries, so the error is logged once per
        // session.
        _gaveUpThisSession = _spawned == null;
    }

    /// <summary>
    /// Moves the existing mod-owned table to <paramref name="pose"/> (despawn + respawn at the new spot).
    /// </summary>
    public bool Relocate(TablePose pose)
    {
        var networkManager = InstanceFinder.NetworkManager;
        if (networkManager == null || !networkManager.IsServerStarted)
            return false;

        if (_spawned != null)
        {
            // The old instance is removed first. If the new spawn fails, no table remains and
            // _spawned stays null.
            networkManager.ServerManager.Despawn(_spawned, new Il2CppSystem.Nullable<DespawnType>());
            _spawned = null;
        }

        _spawned = SpawnAt(networkManager, pose);
        // The relocator saves the pose only when this returns true.
        return _spawned != null;
    }

    private void ResetSession()
    {
        _spawned = null;
        _readySince = -1f;
        _gaveUpThisSession = false;
    }

    private static GameObject? SpawnAt(NetworkManager networkManager, TablePose pose)
    {
        var prefab = RoulettePrefabLocator.Find(networkManager);
        if (prefab == null)
        {
            Log.Error("Could not find the 'Roulette Setup' prefab in FishNet's spawnable prefabs. A game update may have removed it.");
            return null;
        }

        // The rotation is yaw only, matching TablePose.
        var rotation = Quaternion.Euler(0f, pose.YawDegrees, 0f);
        // Instantiate the prefab's GameObject and let the networking layer spawn it as a network object.
        var instance = UnityEngine.Object.Instantiate(prefab.gameObject, new Vector3(pose.X, pose.Y, pose.Z), rotation);

        // The instance is passed to the server spawn with a null connection and a default Scene
        // value.
        networkManager.ServerManager.Spawn(instance, (NetworkConnection?)null, default(Scene));

        Log.Msg($"Roulette table spawned at {pose}.");
        return instance;
    }
}
