/*
 * Handles chat betting on the host. Handle routes each parsed command and collects accepted bets
 * in a ledger. OnSpin moves the ledger and a snapshot of the bettors into one pending spin, and
 * Tick settles that spin half a second after the wheel's stop time. While a spin is pending or the
 * wheel turns, bets, clears and spins are refused. Seeing a different table object wipes all this
 * state before any command runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Il2Cpp;
using Il2CppFishNet.Connection;
using MelonLoader;

namespace RouletteRevival.ChatBetting;

/// <remarks>
/// Host-side command routing. Ledger and settlement are host state; !spin
/// goes straight to the game's spinner.
/// </remarks>
public sealed class ChatBetService
{
    // How long after the wheel stops we settle.
    private const float SettleDelayAfterSpin = 0.5f;

    private readonly BetLedger _ledger = new();
    /// <summary>
    /// Replaced through SetItem rather than changed in place, so the snapshot a pending spin holds
    /// stays fixed while new bets arrive.
    /// </summary>
    private ImmutableDictionary<int, Bettor> _bettors = ImmutableDictionary<int, Bettor>.Empty;
    /// <summary>
    /// Identifies which table the ledger belongs to; when a command arrives for a table with a
    /// different pointer, ResetIfTableChanged wipes the state.
    /// </summary>
    private nint _tablePointer;
    /// <summary>
    /// Non-null from OnSpin until Tick or a table change drops it. While it is set, betting stays
    /// closed even after the spinner stops.
    /// </summary>
    private PendingSpin? _pending;

    private static MelonLogger.Instance Log => Melon<RouletteRevivalMod>.Logger;

    public static ChatBetService Instance { get; } = new();

    /// <summary>Runs on the host for one recognised chat command.</summary>
    public void Handle(NetworkConnection connection, ChatCommand command, long maxPerSpin)
    {
        // Help needs neither a bettor nor a table, so it is answered before either is looked up,
        // with Amount as the page.
        if (command.Kind == ChatCommandKind.Help)
        {
            foreach (var line in ChatHelp.Page((int)command.Amount, TableBridge.ChargeUnit(), maxPerSpin))
            {
                ChatOutput.ToPlayer(connection, line);
            }

            return;
        }

        var bettor = Bettors.FromConnection(connection);
        var table = TableBridge.FindTable();
        if (bettor is null || table == null)
        {
            Log.Warning($"[bet] Ignored {command}: {(bettor is null ? "sender has no player object" : "no roulette table")}.");
            // Only the missing-table case is reported to the sender; a sender without a player
            // object is just logged.
            if (table == null) ChatOutput.ToPlayer(connection, "There's no roulette table right now.");
            return;
        }

        // Runs before every command so a bet never lands in the ledger of an earlier table.
        ResetIfTableChanged(table);
        switch (command.Kind)
        {
            case ChatCommandKind.Bet:
                PlaceBet(connection, table, bettor, command, maxPerSpin);
                break;
            case ChatCommandKind.Clear:
                ClearBets(connection, table, bettor);
                break;
            case ChatCommandKind.ListBets:
                ChatOutput.ToPlayer(connection, "Your bets: " + Describe(_ledger.BetsOf(bettor.PlayerId)));
                break;
            case ChatCommandKind.Spin:
                SpinWheel(connection, table, bettor);
                break;
        }
    }

    /// <summary>
    /// Called when a spin starts on the server. Locks the current chat bets
    /// in and schedules their settlement for after the wheel stops.
    /// </summary>
    public void OnSpin(int result, float spinTime)
    {
        // With no chat bets, the spin leaves _pending as it is.
        if (_ledger.IsEmpty) return;
        // Example: spinTime 8 at unscaledTime 100 gives a due time of 108.5.
        _pending = new PendingSpin(result, UnityEngine.Time.unscaledTime + spinTime + SettleDelayAfterSpin,
            _ledger.TakeAll(), _bettors);
        Log.Msg($"[bet] Spin locked in {_pending.Bets.Count} chat bettor(s); result {result} settles in {spinTime:0.0}s.");
    }

    /// <summary>
    /// Called every frame: settles the locked-in spin once its due time has come. The spin is dropped
    /// before it is settled, so it settles exactly once.
    /// </summary>
    public void Tick()
    {
        var spin = _pending;
        if (spin is null || UnityEngine.Time.unscaledTime < spin.DueTime) return;
        // Because the spin is cleared first, an exception inside SettleSpin loses that spin
        // instead of repeating it on every frame.
        _pending = null;
        SettleSpin(spin);
    }

    /// <summary>
    /// Holds what settlement needs: the result, the due time, the bets keyed by player id, and the
    /// bettor names and client ids.
    /// </summary>
    private sealed class PendingSpin(int result, float dueTime,
        IReadOnlyDictionary<int, IReadOnlyList<PlacedBet>> bets, ImmutableDictionary<int, Bettor> bettors)
    {
        public int Result { get; } = result;
        public float DueTime { get; } = dueTime;
        public IReadOnlyDictionary<int, IReadOnlyList<PlacedBet>> Bets { get; } = bets;
        public ImmutableDictionary<int, Bettor> Bettors { get; } = bettors;
    }

    private void PlaceBet(NetworkConnection connection, RouletteTableNetworked table, Bettor bettor, ChatCommand command, long maxPerSpin)
    {
        // Checking _pending as well as the spinner keeps bets out during the half second between
        // the wheel stopping and settlement.
        if (_pending is not null || TableBridge.IsSpinning())
        {
            ChatOutput.ToPlayer(connection, "Bets are closed while the wheel spins.");
            return;
        }

        var unit = TableBridge.ChargeUnit();
        // TryAdd enforces the unit and the per-spin limit, and its rejection code picks the
        // message in RejectionText.
        var rejection = _ledger.TryAdd(bettor.PlayerId, command.Spot, command.Amount, unit, maxPerSpin);
        if (rejection != BetRejection.None)
        {
            ChatOutput.ToPlayer(connection, RejectionText(rejection, unit, maxPerSpin));
            return;
        }

        _bettors = _bettors.SetItem(bettor.PlayerId, bettor);
        BetDisplay.TableBetDisplay.SetChatBets(table, bettor.PlayerId, _ledger.BetsOf(bettor.PlayerId));
        ChatOutput.ToEveryone($"{bettor.Name} bet {command.Amount:N0} on {command.Spot} (total {_ledger.TotalOf(bettor.PlayerId):N0}).");
    }

    private void SpinWheel(NetworkConnection connection, RouletteTableNetworked table, Bettor bettor)
    {
        if (_pending is not null || TableBridge.IsSpinning())
        {
            ChatOutput.ToPlayer(connection, "The wheel is already spinning.");
            return;
        }

        if (table.sync_PlayerBets.Count == 0)
        {
            ChatOutput.ToPlayer(connection, "Place a bet first (!help for how).");
            return;
        }

        var spinner = UnityEngine.Object.FindObjectOfType<RouletteSpinner>();
        if (spinner == null)
        {
            Log.Warning("[bet] !spin ignored: no roulette wheel.");
            return;
        }

        ChatOutput.ToEveryone(bettor.Name + " spins the wheel!");
        spinner.RpcLogic___Cmd_SpinRoulette___2166136261();
    }

    private void ClearBets(NetworkConnection connection, RouletteTableNetworked table, Bettor bettor)
    {
        if (_pending is not null || TableBridge.IsSpinning())
        {
            ChatOutput.ToPlayer(connection, "Too late, the wheel is spinning.");
            return;
        }

        var taken = _ledger.Clear(bettor.PlayerId);
        // The display is emptied even when nothing was taken back.
        BetDisplay.TableBetDisplay.SetChatBets(table, bettor.PlayerId, Array.Empty<PlacedBet>());
        if (taken > 0)
        {
            ChatOutput.ToEveryone($"{bettor.Name} took back {taken:N0}.");
        }
        else
        {
            ChatOutput.ToPlayer(connection, "You have no bets.");
        }
    }

    private static void SettleSpin(PendingSpin spin)
    {
        var unit = TableBridge.ChargeUnit();
        var lines = new List<string>();
        foreach (var entry in spin.Bets)
        {
            var bettor = spin.Bettors.TryGetValue(entry.Key, out var found) ? found : null;
            // Example: 10000 on red with a black result gives staked 10000, returned 0 and net
            // -10000.
            var result = Settlement.Settle(entry.Value,
                bet => TableBridge.ReturnFor(bet, spin.Result), unit);
            // A bettor who has left is logged and left out of the announced results.
            var connection = bettor is null ? null : Bettors.ConnectionOf(bettor.ClientId);
            if (connection is null)
            {
                Log.Warning($"[bet] Player {entry.Key} left before settling; net {result.Net:N0} not applied.");
                continue;
            }

            ApplyResult(connection, result);
            lines.Add($"{bettor!.Name} {(result.Net >= 0 ? "+" : "-")}{Math.Abs(result.Net):N0}");
        }

        var color = spin.Result == 0 ? "green" : RouletteTable.IsRed(spin.Result) ? "red" : "black";
        ChatOutput.ToEveryone($"{spin.Result} {color}! {string.Join(", ", lines)}");
    }

    private static void ApplyResult(NetworkConnection connection, SettlementResult result)
    {
        // At most one branch runs, because PayAmount and ChargeCount depend on the sign of Net.
        // Example: net -12000 with unit 5000 gives (12000+4999)/5000 = 3 charges. Failures are
        // logged only, with no retry.
        if (result.PayAmount > 0 && !RemotePoints.TryPayTotal(connection, result.PayAmount, out var payError))
        {
            Log.Warning($"[bet] Payout failed: {payError}.");
        }

        if (result.ChargeCount > 0 && !RemotePoints.TryChargeSpinCosts(connection, result.ChargeCount, out var chargeError))
        {
            Log.Warning($"[bet] Charge failed: {chargeError}.");
        }
    }

    private void ResetIfTableChanged(RouletteTableNetworked table)
    {
        if (_tablePointer == table.Pointer) return;

        // Read before the reset so the notice goes out only when bets were actually discarded.
        var had = !_ledger.IsEmpty;
        _tablePointer = table.Pointer;
        _ledger.Reset();
        _bettors = ImmutableDictionary<int, Bettor>.Empty;
        // A locked-in spin is dropped unsettled, so nothing is paid or charged for it.
        _pending = null;
        if (had)
        {
            ChatOutput.ToEveryone("The table moved, so chat bets were cleared (nothing was charged).");
        }
    }

    private static string Describe(IReadOnlyList<PlacedBet> bets)
        => bets.Count == 0 ? "no bets" : string.Join(", ", bets.Select(b => $"{b.Amount:N0} on {b.Spot}"));

    private static string RejectionText(BetRejection rejection, long unit, long maxPerSpin) => rejection switch
    {
        BetRejection.NotMultipleOfUnit => $"bets must be multiples of {unit:N0}.",
        BetRejection.OverSpinLimit => $"the limit is {maxPerSpin:N0} per spin.",
        _ => "that bet isn't valid.",
    };
}
