// Stand-in of FishNet, the game's networking layer, as the host (server and local client in one) sees it:
// the managers, connections, network objects and synced values the mod calls. Messages are handed to the
// stand-in world, which shows them as each player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameStandIn;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Managing;
using Il2CppFishNet.Managing.Client;
using Il2CppFishNet.Managing.Object;
using Il2CppFishNet.Managing.Server;
using Il2CppFishNet.Managing.Timing;
using Il2CppFishNet.Object;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Il2CppFishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager { get; internal set; }

        public static ServerManager ServerManager => NetworkManager?.ServerManager;

        public static ClientManager ClientManager => NetworkManager?.ClientManager;

        public static TimeManager TimeManager => NetworkManager?.TimeManager;
    }
}

namespace Il2CppFishNet.Managing
{
    public sealed class NetworkManager : MonoBehaviour
    {
        public bool IsServerStarted { get; internal set; }

        public PrefabObjects SpawnablePrefabs { get; } = new();

        public ServerManager ServerManager { get; } = new();

        public ClientManager ClientManager { get; } = new();

        public TimeManager TimeManager { get; } = new();
    }
}

namespace Il2CppFishNet.Managing.Object
{
    /// <summary>The prefabs that can be spawned over the network.</summary>
    public sealed class PrefabObjects
    {
        internal List<NetworkObject> Prefabs { get; } = new();

        public int GetObjectCount() => Prefabs.Count;

        public NetworkObject GetObject(bool asServer, int id) => Prefabs[id];
    }
}

namespace Il2CppFishNet.Managing.Server
{
    public sealed class ServerManager
    {
        private int _nextObjectId = 1;

        /// <summary>Connected clients by client id; the host's own connection among them.</summary>
        public Il2CppSystem.Collections.Generic.Dictionary<int, NetworkConnection> Clients { get; } = new();

        internal List<GameObject> Spawned { get; } = new();

        /// <summary>Gives the object its id and owner and starts its behaviours on the server.</summary>
        public void Spawn(GameObject go, NetworkConnection ownerConnection = null, Scene scene = default)
        {
            var networkObject = go.GetComponent<NetworkObject>();
            networkObject.ObjectId = _nextObjectId++;
            foreach (var behaviour in go.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                behaviour.Owner = ownerConnection;
                behaviour.IsServerInitialized = true;
            }

            Spawned.Add(go);
            Console.WriteLine($"[world] Spawned {go.name} (object {networkObject.ObjectId}) at {go.transform.position}.");
        }

        public void Despawn(GameObject go, Il2CppSystem.Nullable<DespawnType> despawnType = null)
        {
            Spawned.Remove(go);
            Console.WriteLine($"[world] Despawned {go.name} (object {go.GetComponent<NetworkObject>().ObjectId}).");
            UnityEngine.Object.Destroy(go);
        }

        /// <summary>Sends a message to every connected client.</summary>
        public void Broadcast<T>(T message, bool requireAuthenticated = true) => World.Deliver(null, message);

        /// <summary>Sends a message to one client.</summary>
        public void Broadcast<T>(NetworkConnection connection, T message, bool requireAuthenticated = true) => World.Deliver(connection, message);
    }
}

namespace Il2CppFishNet.Managing.Client
{
    public sealed class ClientManager
    {
        /// <summary>This game's own connection to the server.</summary>
        public NetworkConnection Connection { get; internal set; }
    }
}

namespace Il2CppFishNet.Managing.Timing
{
    public sealed class TimeManager
    {
        public const int TickRate = 30;

        public uint Tick => (uint)(Time.unscaledTime * TickRate);

        public double TicksToTime(uint tick) => (double)tick / TickRate;
    }
}

namespace Il2CppFishNet.Connection
{
    public sealed class NetworkConnection
    {
        internal NetworkConnection(int clientId, bool isLocalClient)
        {
            ClientId = clientId;
            IsLocalClient = isLocalClient;
        }

        public int ClientId { get; }

        /// <summary>True for the host's own connection.</summary>
        public bool IsLocalClient { get; }

        /// <summary>The player object this connection owns.</summary>
        public NetworkObject FirstObject { get; internal set; }
    }
}

namespace Il2CppFishNet.Object
{
    public enum DespawnType
    {
        Destroy,
        Pool,
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public int ObjectId { get; internal set; } = -1;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The id of the network object this behaviour belongs to (on it or above it).</summary>
        public int ObjectId
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var networkObject = t.GetComponent<NetworkObject>();
                    if (networkObject != null)
                        return networkObject.ObjectId;
                }

                return -1;
            }
        }

        public NetworkConnection Owner { get; internal set; }

        public bool IsServerInitialized { get; internal set; }
    }
}

namespace Il2CppFishNet.Object.Synchronizing
{
    /// <summary>A value the server writes and every client reads.</summary>
    public sealed class SyncVar<T> : ICopiedWithObject
    {
        public SyncVar(T value) => Value = value;

        public T Value { get; set; }

        object ICopiedWithObject.Copy() => new SyncVar<T>(Value);
    }

    /// <summary>A list the server writes and every client reads.</summary>
    public sealed class SyncList<T> : ICopiedWithObject, IEnumerable<T>
    {
        private readonly List<T> _items = new();

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public void Add(T item) => _items.Add(item);

        public void Clear() => _items.Clear();

        internal void RemoveAll(Predicate<T> match) => _items.RemoveAll(match);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object ICopiedWithObject.Copy()
        {
            var copy = new SyncList<T>();
            copy._items.AddRange(_items);
            return copy;
        }
    }
}
