// Stand-in of the game's chat: the host's own lines go to the server as a chat broadcast, the server sends
// each line to everyone, and a system message is drawn as its username then its text.
using System.Runtime.CompilerServices;
using Il2CppFishNet;
using Il2CppFishNet.Connection;
using UnityEngine;

namespace Il2Cpp_Scripts.Systems.Chat
{
    public enum ChatMessageType
    {
        PLAYER_MESSAGE,
        SYSTEM_MESSAGE,
    }

    public enum SystemMessageType
    {
        NONE,
    }

    public sealed class ChatMessage
    {
        public ChatMessage(string message, ChatMessageType messageType)
        {
            Message = message;
            MessageType = messageType;
        }

        public string Message { get; set; }

        public ChatMessageType MessageType { get; }

        public string Username { get; set; }

        public string UserProductId { get; set; }

        public SystemMessageType SystemMessageType { get; private set; }

        public void SetSystemMessageType(SystemMessageType type) => SystemMessageType = type;

        /// <summary>The line as the chat panel draws it; "&lt;size=0&gt;" hides what follows.</summary>
        internal string Drawn()
        {
            var line = MessageType == ChatMessageType.SYSTEM_MESSAGE ? Username + Message : $"{Username}: {Message}";
            var hidden = line.IndexOf("<size=0>", System.StringComparison.Ordinal);
            return hidden < 0 ? line : line[..hidden];
        }
    }

    public class ChatManagerBase : MonoBehaviour
    {
        /// <summary>The local player's line, sent to the server as a chat broadcast.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendChatMessage(string cleanedString)
        {
            var connection = InstanceFinder.ClientManager.Connection;
            var message = new ChatMessage(cleanedString, ChatMessageType.PLAYER_MESSAGE) { Username = GameStandIn.World.NameOf(connection) };
            OnServerReceivedChatBroadcastFromClient(connection, message);
        }

        /// <summary>The server passes a player's line on to everyone.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnServerReceivedChatBroadcastFromClient(NetworkConnection networkConnection, ChatMessage chatMessage) =>
            InstanceFinder.ServerManager.Broadcast(chatMessage, requireAuthenticated: true);
    }

    public sealed class ChatManager : ChatManagerBase
    {
        public static ChatManager Instance { get; internal set; }

        /// <summary>A line on this game's own chat panel only.</summary>
        public void SendLocalSystemChatMessage(string message) => System.Console.WriteLine($"[chat to {GameStandIn.World.LocalName}] {message}");
    }
}
