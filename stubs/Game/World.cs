// The stand-in world the example and the tests run in: a scene with the host's camera, HUD and chat, a
// flat floor, FishNet's spawnable prefabs (players, the arcade Big Wheel, the roulette table with its
// betting HUD), a lobby the local player hosts, players without the mod who join, chat, bet, spin and
// leave, and the game's frame loop. Not a game: it does what the mod's calls need, and prints what
// players would see.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2Cpp;
using Il2Cpp_Scripts.Systems.Chat;
using Il2CppFishNet;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Managing;
using Il2CppFishNet.Object;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GameStandIn;

public static class World
{
    public const float FloorHeight = 31f;
    public const float FrameSeconds = 0.05f;
    public const long StartingPoints = 100_000;
    public const string LocalName = "Host";

    /// <summary>The floor spans this far either way of its centre.</summary>
    private const float FloorHalfSize = 60f;
    private static readonly Vector3 FloorCentre = new(0f, FloorHeight, 120f);
    private static readonly Vector3 LobbySpawn = new(0f, FloorHeight, 118f);

    private static readonly Dictionary<int, string> Names = new();
    private static readonly Dictionary<int, long> Points = new();
    private static int _nextClientId;

    static World() => Reset();

    /// <summary>What runs once a frame after the game's own frame work: the mod loader's update.</summary>
    public static Action FrameUpdate { get; set; }

    private static NetworkManager Network => InstanceFinder.NetworkManager;

    public static bool IsOnFloor(float x, float z) =>
        Math.Abs(x - FloorCentre.x) <= FloorHalfSize && Math.Abs(z - FloorCentre.z) <= FloorHalfSize;

    /// <summary>A fresh scene, out of any lobby. The clock keeps running.</summary>
    public static void Reset()
    {
        foreach (var go in GameObject.Live.ToList())
            go.MarkDestroyed();
        Names.Clear();
        Points.Clear();
        PlayerControl.LocalPlayerInstance = null;
        PlayerReferenceManager.Instance = null;

        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.SpawnablePrefabs.Prefabs.AddRange(new[] { PlayerPrefab(), BigWheelPrefab(), TablePrefab() });
        InstanceFinder.NetworkManager = network;
        Camera.main = new GameObject("Main Camera").AddComponent<Camera>();
        UiReferenceController.Instance = new GameObject("HUD").AddComponent<UiReferenceController>();
        ChatManager.Instance = new GameObject("Chat").AddComponent<ChatManager>();
    }

    public static void Host()
    {
        if (Network.IsServerStarted)
        {
            Console.WriteLine("[world] Already hosting.");
            return;
        }

        Network.IsServerStarted = true;
        Console.WriteLine($"[world] {LocalName} hosts a lobby.");
        var lobby = new GameObject("PlayerReferenceManager");
        lobby.AddComponent<NetworkObject>();
        PlayerReferenceManager.Instance = lobby.AddComponent<PlayerReferenceManager>();
        Network.ServerManager.Spawn(lobby);
        Network.ServerManager.Spawn(UnityEngine.Object.Instantiate(Prefab("Arcade Big Wheel"), new Vector3(-6f, FloorHeight, 110f), Quaternion.identity));

        var connection = Connect(LocalName, isLocal: true);
        Network.ClientManager.Connection = connection;
        PlayerControl.LocalPlayerInstance = connection.FirstObject.GetComponent<PlayerControl>();
        Camera.main.transform.position = LobbySpawn;
    }

    public static void Leave()
    {
        if (!Network.IsServerStarted)
        {
            Console.WriteLine("[world] Not hosting.");
            return;
        }

        foreach (var go in Network.ServerManager.Spawned.ToList())
            Network.ServerManager.Despawn(go);
        Network.IsServerStarted = false;
        Network.ServerManager.Clients.Clear();
        Network.ClientManager.Connection = null;
        PlayerControl.LocalPlayerInstance = null;
        PlayerReferenceManager.Instance = null;
        Names.Clear();
        Points.Clear();
        Console.WriteLine($"[world] {LocalName} closed the lobby.");
    }

    public static void Join(string name)
    {
        if (!Network.IsServerStarted || ConnectionOf(name) != null)
        {
            Console.WriteLine($"[world] {name} can't join: no lobby, or the name is taken.");
            return;
        }

        Connect(name, isLocal: false);
        Console.WriteLine($"[world] {name} joined.");
    }

    public static void Drop(string name)
    {
        var connection = ConnectionOf(name);
        if (connection == null || connection.IsLocalClient)
        {
            Console.WriteLine($"[world] No other player named {name}.");
            return;
        }

        Network.ServerManager.Despawn(connection.FirstObject.gameObject);
        Network.ServerManager.Clients.Remove(connection.ClientId);
        PlayerReferenceManager.Instance.sync_PlayerReferences.RemoveAll(r => r.ConnectionID == connection.ClientId);
        Console.WriteLine($"[world] {name} left.");
    }

    /// <summary>A chat line: the host's through its chat manager, another player's as it reaches the server.</summary>
    public static void Say(string name, string text)
    {
        var connection = ConnectionOf(name);
        if (connection == null)
            Console.WriteLine($"[world] No player named {name}.");
        else if (connection.IsLocalClient)
            ChatManager.Instance.SendChatMessage(text);
        else
            ChatManager.Instance.OnServerReceivedChatBroadcastFromClient(connection, new ChatMessage(text, ChatMessageType.PLAYER_MESSAGE) { Username = name });
    }

    /// <summary>A player's chips on the table's own board: a pocket number or a bet type name, and an amount.</summary>
    public static void Board(string name, IEnumerable<(string Spot, long Amount)> chips)
    {
        var connection = ConnectionOf(name);
        var table = UnityEngine.Object.FindObjectOfType<RouletteTableNetworked>();
        if (connection == null || table == null)
        {
            Console.WriteLine("[world] No such player, or no table.");
            return;
        }

        var bets = new Il2CppSystem.Collections.Generic.List<RouletteTable.RouletteBet>();
        foreach (var (spot, amount) in chips)
        {
            bets.Add(int.TryParse(spot, out var number)
                ? new RouletteTable.RouletteBet(RouletteBetType.NUMBER, number, amount)
                : new RouletteTable.RouletteBet(Enum.Parse<RouletteBetType>(spot, ignoreCase: true), -1, amount));
        }

        table.RpcReader___Cmd_SetBetList___2449647308(bets, connection);
    }

    /// <summary>A player presses the table's spin button: the server's spin command runs.</summary>
    public static void Spin(string name)
    {
        var spinner = UnityEngine.Object.FindObjectOfType<RouletteSpinner>();
        if (ConnectionOf(name) == null || spinner == null)
            Console.WriteLine("[world] No such player, or no table.");
        else
            spinner.RpcLogic___Cmd_SpinRoulette___2166136261();
    }

    /// <summary>The host presses a function key ("F8") for one frame.</summary>
    public static void PressKey(string key)
    {
        if (key.Length < 2 || !int.TryParse(key[1..], out var number) || number is < 1 or > 12 || char.ToUpperInvariant(key[0]) != 'F')
        {
            Console.WriteLine($"[world] No key {key}; F1 to F12.");
            return;
        }

        Keyboard.current.Key(number).wasPressedThisFrame = true;
        RunFrame();
    }

    /// <summary>The host stands at a spot looking toward a yaw (and pitch), in degrees.</summary>
    public static void Look(float x, float y, float z, float yaw, float pitch)
    {
        var camera = Camera.main.transform;
        camera.position = new Vector3(x, y, z);
        camera.rotation = Quaternion.Euler(pitch, yaw, 0f);
        if (PlayerControl.LocalPlayerInstance != null)
        {
            PlayerControl.LocalPlayerInstance.transform.position = camera.position;
            PlayerControl.LocalPlayerInstance.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }
    }

    /// <summary>The host selects a number tile on the betting panel.</summary>
    public static void SelectTile(int number)
    {
        var ui = UiReferenceController.Instance;
        var tile = ui.rouletteButtons.FirstOrDefault(b => b != null && b.betType == RouletteBetType.NUMBER && b.betNumber == number);
        if (tile == null)
            Console.WriteLine($"[world] No live tile {number}.");
        else
            ui.currentSelectedRouletteButton = tile;
    }

    /// <summary>The selection moves away from the selected tile.</summary>
    public static void Deselect()
    {
        var tile = UiReferenceController.Instance.currentSelectedRouletteButton;
        if (tile != null)
            tile.selectableUi.Deselect();
    }

    public static void Seed(int seed) => UnityEngine.Random.InitState(seed);

    public static void Wait(float seconds)
    {
        for (var i = 0; i < Math.Ceiling(seconds / FrameSeconds - 0.001); i++)
            RunFrame();
    }

    /// <summary>One game frame: the clock moves on, the mods update, a pressed key is released.</summary>
    public static void RunFrame()
    {
        // Each frame adds a fixed 0.05 seconds, whereas Unity's unscaledTime advances by the real
        // time the frame took.
        Time.unscaledTime += FrameSeconds;
        FrameUpdate?.Invoke();
        Keyboard.current.ReleaseAll();
    }

    /// <summary>What the players see of the table, the host's HUD and everyone's points.</summary>
    public static void Show()
    {
        var table = UnityEngine.Object.FindObjectOfType<RouletteTable>();
        Console.WriteLine(table == null
            ? "[show] table: none"
            : $"[show] table: {PathOf(table)} at {table.transform.position} yaw {table.transform.eulerAngles.y:0}");
        if (table != null)
        {
            var bets = table.GetComponent<RouletteTableNetworked>().sync_PlayerBets;
            Console.WriteLine("[show] chips: " + (bets.Count == 0 ? "none" : string.Join(", ", bets.Select(b =>
                $"{(b.betType == RouletteBetType.NUMBER ? b.number.ToString() : b.betType.ToString())} {b.amount:N0}"))));
            Console.WriteLine($"[show] synced spin time: {table.spinner.sync_LastSpinNetworkTime.Value:0.##}");
            var board = table.transform.Find("(Canvas) Roulette Betting (on)/Betting board");
            Console.WriteLine("[show] '2 to 1' tiles: " + string.Join(" ", board.Find("2 to 1").GetComponentsInChildren<RouletteButtonUI>(true).Select(b => b.betType))
                + " beside row " + string.Join(" ", board.Find("Numbers 34-36").GetComponentsInChildren<RouletteButtonUI>(true).Select(b => b.betNumber)));
        }

        var ui = UiReferenceController.Instance;
        Console.WriteLine($"[show] HUD bet amount: {PathOf(ui.rouletteBetAmountText)} \"{ui.rouletteBetAmountText?.text}\"");
        Console.WriteLine($"[show] HUD total bet: {PathOf(ui.rouletteCurrentTotalBetText)}");
        Console.WriteLine($"[show] HUD max win: {PathOf(ui.rouletteMaxWinText)}");
        Console.WriteLine($"[show] HUD odds: {PathOf(ui.rouletteCurrentOddsText)}");
        Console.WriteLine($"[show] HUD buttons: increase {PathOf(ui.rouletteIncreaseBetButton)}, decrease {PathOf(ui.rouletteDecreaseBetButton)}, clear {PathOf(ui.rouletteClearBetsButton)}");
        var menu = ui.interactionMenus.FirstOrDefault(m => m.menuType == MenuType.RouletteMenu);
        Console.WriteLine("[show] RouletteMenu panel: " + (menu == null ? "no entry" : PathOf(menu.menu.panel)));
        var selected = ui.currentSelectedRouletteButton;
        Console.WriteLine("[show] selected tile: " + (selected == null ? "none" : selected.betNumber.ToString()));
        Console.WriteLine("[show] points: " + (Points.Count == 0 ? "none" : string.Join(", ", Points.Select(p => $"{Names[p.Key]} {p.Value:N0}"))));
    }

    /// <summary>A target RPC's points change, on the target player's own game.</summary>
    internal static void ChangePoints(NetworkConnection connection, long delta)
    {
        var now = Points[connection.ClientId] += delta;
        Console.WriteLine($"[points] {NameOf(connection)} {(delta >= 0 ? "+" : "-")}{Math.Abs(delta):N0} (now {now:N0})");
    }

    /// <summary>A network message arriving: chat lines are drawn on the receiving panels.</summary>
    internal static void Deliver(NetworkConnection connection, object message)
    {
        var text = message is ChatMessage chat ? chat.Drawn() : message?.ToString();
        Console.WriteLine(connection == null ? $"[chat] {text}" : $"[chat to {NameOf(connection)}] {text}");
    }

    internal static string NameOf(NetworkConnection connection) =>
        connection != null && Names.TryGetValue(connection.ClientId, out var name) ? name : "nobody";

    private static NetworkConnection ConnectionOf(string name) =>
        Network.ServerManager.Clients.Values.FirstOrDefault(c => NameOf(c) == name);

    private static NetworkConnection Connect(string name, bool isLocal)
    {
        var connection = new NetworkConnection(isLocal ? 0 : ++_nextClientId, isLocal);
        Network.ServerManager.Clients[connection.ClientId] = connection;
        Names[connection.ClientId] = name;
        Points[connection.ClientId] = StartingPoints;

        var player = UnityEngine.Object.Instantiate(Prefab("Player"), LobbySpawn, Quaternion.identity);
        player.name = $"Player ({name})";
        player.GetComponent<UsernameController>().username = name;
        Network.ServerManager.Spawn(player, connection);
        connection.FirstObject = player.GetComponent<NetworkObject>();
        PlayerReferenceManager.Instance.sync_PlayerReferences.Add(new PlayerReference { ConnectionID = connection.ClientId, Username = name });
        return connection;
    }

    private static GameObject Prefab(string name) =>
        Network.SpawnablePrefabs.Prefabs.First(p => p.gameObject.name == name).gameObject;

    private static string PathOf(UnityEngine.Object obj)
    {
        if (obj is null)
            return "none";
        if (obj == null)
            return "destroyed";

        var names = new List<string>();
        for (var t = ((Component)obj).transform; t != null; t = t.parent)
            names.Insert(0, t.parent == null ? $"{t.name}#{t.GetComponent<NetworkObject>()?.ObjectId}" : t.name);
        return string.Join("/", names);
    }

    private static string PathOf(GameObject go) => go is null ? "none" : go == null ? "destroyed" : PathOf(go.transform);

    private static NetworkObject PlayerPrefab()
    {
        var root = new GameObject("Player");
        var networkObject = root.AddComponent<NetworkObject>();
        root.AddComponent<PlayerControl>().usernameController = root.AddComponent<UsernameController>();
        root.AddComponent<PlayerHideSeekController>();
        root.MakePrefab();
        return networkObject;
    }

    private static NetworkObject BigWheelPrefab()
    {
        var root = new GameObject("Arcade Big Wheel");
        var networkObject = root.AddComponent<NetworkObject>();
        root.AddComponent<ArcadeWheelSpinInteractable>();
        root.MakePrefab();
        return networkObject;
    }

    /// <summary>
    /// The table: its wheel, and its betting HUD with the panel's texts and buttons and a board of tiles:
    /// zero, 1-36 in columns of three, the outside spots, and '2 to 1' tiles whose column types do not
    /// match the rows beside them.
    /// </summary>
    private static NetworkObject TablePrefab()
    {
        var root = new GameObject("Roulette Setup");
        var networkObject = root.AddComponent<NetworkObject>();
        var table = root.AddComponent<RouletteTable>();
        var networked = root.AddComponent<RouletteTableNetworked>();
        table.spinner = Child(root, "Roulette Wheel").AddComponent<RouletteSpinner>();
        table.spinner.rouletteTableNetworked = networked;

        var canvas = Child(root, "(Canvas) Roulette Betting (on)");
        var panel = Child(canvas, "Roulette table menu interactions (off)");
        Child(panel, "current selected odds").AddComponent<TMP_Text>();
        Child(Child(panel, "potential earnings"), "slkjflksdjf (1)").AddComponent<TMP_Text>();
        Child(panel, "(button) clear bets").AddComponent<Button>();
        var amount = Child(panel, "change betting amount");
        Child(amount, "Text (TMP) (1)").AddComponent<TMP_Text>();
        var layout = Child(amount, "layout gruop");
        Child(layout, "Text (TMP)").AddComponent<TMP_Text>();
        Child(layout, "(button) decrease bet").AddComponent<Button>();
        Child(layout, "(button) increase bet").AddComponent<Button>();

        var board = Child(canvas, "Betting board");
        Tile(Child(board, "Zero"), RouletteBetType.NUMBER, 0);
        for (var first = 1; first <= 34; first += 3)
        {
            var row = Child(board, $"Numbers {first}-{first + 2}");
            for (var number = first; number < first + 3; number++)
                Tile(row, RouletteBetType.NUMBER, number);
        }

        var outside = Child(board, "Outside");
        for (var type = RouletteBetType.RED; type <= RouletteBetType.DOZEN_3; type++)
            Tile(outside, type, -1);
        var columns = Child(board, "2 to 1");
        foreach (var type in new[] { RouletteBetType.COLUMN_3, RouletteBetType.COLUMN_2, RouletteBetType.COLUMN_1 })
            Tile(columns, type, -1);

        root.MakePrefab();
        return networkObject;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static void Tile(GameObject row, RouletteBetType type, int number)
    {
        var tile = Child(row, type == RouletteBetType.NUMBER ? $"Tile {number}" : $"Tile {type}");
        var button = tile.AddComponent<RouletteButtonUI>();
        button.betType = type;
        button.betNumber = number;
        button.selectableUi = tile.AddComponent<AnimationSelectableUi>();
    }
}
