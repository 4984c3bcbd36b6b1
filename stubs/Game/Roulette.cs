// Stand-in of the game's roulette table: the table, its networked side, the spinner and the betting
// board's tiles, with the real rules of a single-zero wheel. Methods the mod patches are never inlined.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Il2CppFishNet;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using Il2CppFishNet.Object.Synchronizing;
using UnityEngine;

namespace Il2Cpp
{
    /// <summary>NUMBER first, then the outside spots.</summary>
    public enum RouletteBetType
    {
        NUMBER,
        RED,
        BLACK,
        ODD,
        EVEN,
        LOW,
        HIGH,
        DOZEN_1,
        DOZEN_2,
        DOZEN_3,
        COLUMN_1,
        COLUMN_2,
        COLUMN_3,
    }

    public sealed class RouletteTable : MonoBehaviour
    {
        private static readonly int[] RedNumbers = { 1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36 };

        public RouletteSpinner spinner;

        /// <summary>A spin's result reaches the table, which shows it once the given time has passed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSpin(int result, float spinTime)
        {
            var colour = result == 0 ? "green" : IsRed(result) ? "red" : "black";
            Console.WriteLine($"[wheel] The table shows {result} {colour} after {spinTime:0.00} s.");
        }

        public static bool IsRed(int number) => RedNumbers.Contains(number);

        public static bool IsWinningBet(RouletteBet bet, int result)
        {
            var inRange = result is >= 1 and <= 36;
            return bet.betType switch
            {
                RouletteBetType.NUMBER => result == bet.number,
                RouletteBetType.RED => IsRed(result),
                RouletteBetType.BLACK => inRange && !IsRed(result),
                RouletteBetType.ODD => inRange && result % 2 == 1,
                RouletteBetType.EVEN => inRange && result % 2 == 0,
                RouletteBetType.LOW => result is >= 1 and <= 18,
                RouletteBetType.HIGH => result is >= 19 and <= 36,
                >= RouletteBetType.DOZEN_1 and <= RouletteBetType.DOZEN_3 =>
                    inRange && (result - 1) / 12 == bet.betType - RouletteBetType.DOZEN_1,
                _ => inRange && (result - 1) % 3 == bet.betType - RouletteBetType.COLUMN_1,
            };
        }

        /// <summary>What a winning bet returns, stake included.</summary>
        public static long CalculatePayout(RouletteBet bet) => bet.amount * bet.betType switch
        {
            RouletteBetType.NUMBER => 36,
            >= RouletteBetType.DOZEN_1 => 3,
            _ => 2,
        };

        public sealed class RouletteBet
        {
            public RouletteBetType betType;
            public int number;
            public long amount;

            public RouletteBet(RouletteBetType betType, int number, long amount)
            {
                this.betType = betType;
                this.number = number;
                this.amount = amount;
            }
        }
    }

    /// <summary>The table's networked side, on the same object as the table.</summary>
    public sealed class RouletteTableNetworked : NetworkBehaviour
    {
        /// <summary>The chips every client draws on the table.</summary>
        public SyncList<RouletteTable.RouletteBet> sync_PlayerBets = new();

        /// <summary>The observers' RPC: every game's table gets the result.</summary>
        public void Server_OnSpin(int result, float time) => GetComponent<RouletteTable>().OnSpin(result, time);

        /// <summary>A player's board bets arrive on the server and become the table's chips.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RpcReader___Cmd_SetBetList___2449647308(Il2CppSystem.Collections.Generic.List<RouletteTable.RouletteBet> bets, NetworkConnection conn)
        {
            sync_PlayerBets.Clear();
            foreach (var bet in bets)
                sync_PlayerBets.Add(bet);
        }
    }

    public sealed class RouletteSpinner : NetworkBehaviour
    {
        public float spinTime = 5f;
        public float stopWheelBeforeEndMultiplier = 0.9f;
        public RouletteTableNetworked rouletteTableNetworked;

        /// <summary>The network time of the last spin.</summary>
        public SyncVar<double> sync_LastSpinNetworkTime = new(0d);

        public bool IsSpinning
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => NetworkTime < sync_LastSpinNetworkTime.Value + spinTime;
        }

        private static double NetworkTime => InstanceFinder.TimeManager.TicksToTime(InstanceFinder.TimeManager.Tick);

        /// <summary>The observers' RPC that turns the wheel.</summary>
        public void Rpc_SpinWheel(float time, int number, float multiplier) =>
            Console.WriteLine($"[wheel] The wheel turns for {time:0.00} s toward {number}.");

        /// <summary>The server's side of a player's spin request.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RpcLogic___Cmd_SpinRoulette___2166136261()
        {
            if (IsSpinning)
                return;

            var number = UnityEngine.Random.Range(0, 37);
            sync_LastSpinNetworkTime.Value = NetworkTime;
            rouletteTableNetworked.Server_OnSpin(number, spinTime);
            Rpc_SpinWheel(spinTime, number, stopWheelBeforeEndMultiplier);
        }
    }

    public sealed class AnimationSelectableUi : MonoBehaviour
    {
        /// <summary>Plays the tile's deselect animation.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deselect()
        {
        }
    }

    /// <summary>A tile of the betting board; each live tile registers with the host's HUD controller.</summary>
    public sealed class RouletteButtonUI : MonoBehaviour
    {
        public RouletteBetType betType;
        public int betNumber;
        public AnimationSelectableUi selectableUi;

        protected internal override void Awake() => UiReferenceController.Instance?.rouletteButtons.Add(this);
    }
}
