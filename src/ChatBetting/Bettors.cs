using Il2CppFishNet;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Managing.Server;
using Il2Cpp;
using Il2CppFishNet.Object;
using UnityEngine;

namespace RouletteRevival.ChatBetting;

/// <summary>One connected player who can be staked.</summary>
public sealed class Bettor
{
    public Bettor(int clientId, int playerId, string name)
    {
        ClientId = clientId;
        PlayerId = playerId;
        Name = name;
    }

    /// <summary>Server-side connection id.</summary>
    public int ClientId { get; }

    /// <summary>Networked object id of the player.</summary>
    public int PlayerId { get; }

    public string Name { get; }
}

/// <summary>Resolves gameplay players from FishNet connections.</summary>
public static class Bettors
{
    /// <summary>
    /// Bettor for a connection's player object, or <c>null</c> when it has none yet.
    /// </summary>
    public static Bettor FromConnection(NetworkConnection connection)
    {
        // A connection with no object yet, or whose object has no PlayerControl, gives null, and
        // callers must handle that.
        NetworkObject playerObject = connection.FirstObject;
        PlayerControl player = playerObject == null ? null : playerObject.GetComponent<PlayerControl>();
        if (player == null)
        {
            return null;
        }

        // Two ids are kept. ClientId finds the connection again through ConnectionOf, and ObjectId
        // identifies the player object.
        return new Bettor(connection.ClientId, player.ObjectId, UsernameOf(connection, player));
    }

    /// <summary>
    /// The connection's username: the lobby username list first (keyed by server connection
    /// id), then the synced player's own username, then a numbered fallback.
    /// </summary>
    static string UsernameOf(NetworkConnection connection, PlayerControl player)
    {
        PlayerReferenceManager playerReferenceManager = PlayerReferenceManager.Instance;
        Il2CppFishNet.Object.Synchronizing.SyncList<PlayerReference> references =
            playerReferenceManager == null ? null : playerReferenceManager.sync_PlayerReferences;

        if (references != null)
        {
            for (int i = 0; i < references.Count; i++)
            {
                PlayerReference reference = references[i];
                // Lobby entries are matched by connection id, and the first entry with a non-blank
                // name wins.
                if (reference != null && reference.ConnectionID == connection.ClientId
                    && !string.IsNullOrWhiteSpace(reference.Username))
                {
                    return reference.Username;
                }
            }
        }

        string own = player.usernameController == null ? null : player.usernameController.GetUsername();
        if (!string.IsNullOrWhiteSpace(own))
        {
            return own;
        }

        // Every path returns a non-blank name, so a Bettor built here never has an empty Name.
        return $"Player {connection.ClientId}";
    }

    /// <summary>Connection for a stored client id, or <c>null</c> when it has left.</summary>
    public static NetworkConnection ConnectionOf(int clientId)
    {
        ServerManager serverManager = InstanceFinder.ServerManager;
        // A missing ServerManager and a client id no longer in Clients both give null.
        return serverManager != null && serverManager.Clients.TryGetValue(clientId, out NetworkConnection connection)
            ? connection
            : null;
    }
}
