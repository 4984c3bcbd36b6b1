using System;
using Il2CppFishNet;
using Il2CppFishNet.Connection;
using MelonLoader;

namespace RouletteRevival.ChatBetting;

/// <remarks>
/// Routes roulette chat commands to the host's bet service. The host's own
/// lines are caught in SendChatMessage; other players' lines are caught when
/// the server receives their chat broadcast.
/// </remarks>
public static class ChatCommandRouter
{
    /// <summary>Returns true when the message was a roulette command and was handled.</summary>
    public static bool TryHandle(NetworkConnection? sender, string? message)
    {
        var settings = RouletteRevivalMod.Settings;
        // On a non-host, or with no sender, every line passes through untouched.
        if (settings is null || sender == null || !RouletteRevival.Spawning.RouletteTableSpawner.IsHosting) return false;
        if (!ChatCommandParser.TryParse(message, out var command)) return false;
        // A recognised command arriving while chat betting is off returns false, so it is sent as
        // normal chat.
        if (!settings.ChatBetting) return false;

        // command is non-null because TryParse returned true.
        ChatBetService.Instance.Handle(sender, command!, settings.ChatBetMaxPerSpin);
        return true;
    }
}

/// <summary>
/// Catches the host's own roulette commands before they are sent as chat.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Il2Cpp_Scripts.Systems.Chat.ChatManagerBase), nameof(Il2Cpp_Scripts.Systems.Chat.ChatManagerBase.SendChatMessage))]
internal static class HostChatPatch
{
    private static bool Prefix(string cleanedString)
    {
        try
        {
            // A false return from a Harmony prefix skips the game's send, so a handled command is
            // never posted. With no ClientManager the sender is null and the line goes out
            // normally.
            return !ChatCommandRouter.TryHandle(InstanceFinder.ClientManager != null
                ? InstanceFinder.ClientManager.Connection : null, cleanedString);
        }
        catch (Exception e)
        {
            Melon<RouletteRevivalMod>.Logger.Error($"Roulette host chat command failed; sending it as normal chat: {e}");
            return true;
        }
    }
}

/// <summary>
/// Commands reach the server as a separate public chat message. We consume
/// only recognised roulette lines, stopping the broadcast so the command
/// text never reaches the table.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Il2Cpp_Scripts.Systems.Chat.ChatManagerBase), nameof(Il2Cpp_Scripts.Systems.Chat.ChatManagerBase.OnServerReceivedChatBroadcastFromClient))]
internal static class ServerChatPatch
{
    private static bool Prefix(NetworkConnection networkConnection, Il2Cpp_Scripts.Systems.Chat.ChatMessage chatMessage)
    {
        try
        {
            // A null message is not a command, so it passes through.
            return !ChatCommandRouter.TryHandle(networkConnection, chatMessage?.Message);
        }
        catch (Exception e)
        {
            Melon<RouletteRevivalMod>.Logger.Error($"Roulette chat command failed; letting the message through: {e}");
            return true;
        }
    }
}
