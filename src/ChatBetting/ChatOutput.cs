using System;
using Il2CppFishNet;
using Il2CppFishNet.Connection;
using Il2Cpp_Scripts.Systems.Chat;
using MelonLoader;

namespace RouletteRevival.ChatBetting;

/// <summary>
/// Chat messages out of the host, as themselves.
///
/// Messages are built as system chat messages and broadcast straight through
/// the server manager, so they carry the roulette line rather than the host's
/// account. Lines for the host itself go to the local chat panel.
/// </summary>
public static class ChatOutput
{
    private static MelonLogger.Instance Log => Melon<RouletteRevivalMod>.Logger;

    /// <summary>A line for everyone at the table.</summary>
    public static void ToEveryone(string text)
    {
        try
        {
            // A failed broadcast is only logged, so the command that triggered it still completes.
            InstanceFinder.ServerManager.Broadcast(Message(text), requireAuthenticated: true);
        }
        catch (Exception e)
        {
            Log.Warning("Roulette chat broadcast failed: " + e.Message);
        }
    }

    /// <summary>A line for one player, falling back to local output for the host.</summary>
    public static void ToPlayer(NetworkConnection player, string text)
    {
        // The host is reached through its local chat panel rather than a broadcast to a
        // connection.
        if (player.IsLocalClient)
        {
            ChatManager.Instance.SendLocalSystemChatMessage(ChatLineFormat.Line(text));
            return;
        }

        try
        {
            InstanceFinder.ServerManager.Broadcast(player, Message(text), requireAuthenticated: true);
        }
        catch (Exception e)
        {
            Log.Warning($"Private roulette message to client {player.ClientId} failed: {e.Message}");
        }
    }

    private static ChatMessage Message(string text)
    {
        // The text goes in Username with HideRest after it. The body stays empty, so only the
        // roulette line is drawn.
        var message = new ChatMessage(string.Empty, ChatMessageType.SYSTEM_MESSAGE)
        {
            Username = ChatLineFormat.InSystemTemplate(text),
            UserProductId = string.Empty,
        };
        message.SetSystemMessageType(SystemMessageType.NONE);
        return message;
    }
}
