using Il2CppFishNet.Managing;
using Il2CppFishNet.Object;

namespace RouletteRevival.Spawning;

/// <summary>
/// Locates the roulette table prefab through the networking layer's registered spawnable prefabs, so the
/// instance can be spawned as a network object.
/// </summary>
public static class RoulettePrefabLocator
{
    public static NetworkObject? Find(NetworkManager networkManager)
    {
        var prefabs = networkManager.SpawnablePrefabs;
        if (prefabs == null)
            return null;

        // The first matching prefab wins. Null is returned when there is no prefab list or no name
        // matches.
        var count = prefabs.GetObjectCount();
        for (var i = 0; i < count; i++)
        {
            var candidate = prefabs.GetObject(true, i);
            if (candidate != null && PrefabNames.IsRouletteSetup(candidate.gameObject.name))
                return candidate;
        }

        return null;
    }
}
