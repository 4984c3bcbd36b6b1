// Stand-in of the game's players, their lobby list and their points (the hide-and-seek payouts and the
// arcade Big Wheel's spin cost). A target RPC changes the target player's own points.
using System;
using System.Runtime.CompilerServices;
using GameStandIn;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using Il2CppFishNet.Object.Synchronizing;
using UnityEngine;

namespace Il2Cpp
{
    public sealed class PlayerControl : NetworkBehaviour
    {
        public static PlayerControl LocalPlayerInstance { get; internal set; }

        public UsernameController usernameController;
    }

    public sealed class UsernameController : MonoBehaviour
    {
        internal string username;

        public string GetUsername() => username;
    }

    public sealed class PlayerReference
    {
        public int ConnectionID;
        public string Username;
    }

    /// <summary>The lobby's list of players, by connection.</summary>
    public sealed class PlayerReferenceManager : NetworkBehaviour
    {
        public static PlayerReferenceManager Instance { get; internal set; }

        public SyncList<PlayerReference> sync_PlayerReferences = new();
    }

    public sealed class PlayerHideSeekController : NetworkBehaviour
    {
        /// <summary>Adds a mini-game's points on the target's own game.</summary>
        public void Target_AddPoints(NetworkConnection conn, int placement, int points) => World.ChangePoints(conn, points);
    }

    public sealed class ArcadeWheelSpinInteractable : NetworkBehaviour
    {
        public int costOfSpin = 1000;

        /// <summary>Takes one spin's cost from the target's points.</summary>
        public void Target_SpendPoints(NetworkConnection conn, float reward) => World.ChangePoints(conn, -costOfSpin);
    }
}
