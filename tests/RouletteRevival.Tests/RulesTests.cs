/*
 * Unit tests, with no session, for the pure rules the game-facing code relies on: amount, spot and
 * chat command parsing, the bet ledger, settlement, help paging, chip aggregation, placement math,
 * hotkey and prefab-name checks, spin timing, the lock rules, column membership and HUD path
 * checks. Each case pins an edge: refusals leave state as it was, fractional or overflowing
 * amounts fail, angles wrap into one turn and bad poses fall back to the default. Results are
 * compared by value with Assert.Equal, so the tests rely on value equality of BetSpot, PlacedBet,
 * ChatCommand and TablePose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RouletteRevival.BetDisplay;
using RouletteRevival.ChatBetting;
using RouletteRevival.Hud;
using RouletteRevival.Input;
using RouletteRevival.Placement;
using RouletteRevival.Spawning;
using RouletteRevival.SpinDispatch;
using RouletteRevival.TableLock;
using Xunit;

namespace RouletteRevival.Tests;

/// <summary>The pure rules the jobs rest on.</summary>
public class RulesTests
{
    /// <summary>
    /// An outside spot built this way carries OutsideNumber as its number, as the spot parser cases
    /// expect.
    /// </summary>
    private static readonly BetSpot Red = BetSpot.Outside(BetKind.Red);

    [Theory]
    [InlineData("1000", 1000)]
    [InlineData("10k", 10_000)]
    [InlineData("1.5M", 1_500_000)]
    [InlineData(" 1,000 ", 1000)]
    [InlineData("1000m", 1_000_000_000)]
    public void AmountParserReadsSuffixesAndSeparators(string text, long expected)
    {
        Assert.True(AmountParser.TryParse(text, out var amount));
        Assert.Equal(expected, amount);
    }

    [Theory]
    [InlineData("")]
    [InlineData("0")]
    [InlineData("-5")]
    [InlineData("1e3")]
    [InlineData("1.2345k")]
    [InlineData("1001m")]
    [InlineData("9999999999999999999999999999k")]
    [InlineData("ten")]
    public void AmountParserRejectsWhatIsNoWholePositiveStake(string text)
    {
        Assert.False(AmountParser.TryParse(text, out var amount));
        Assert.Equal(0, amount);
    }

    [Theory]
    [InlineData("0", BetKind.Number, 0)]
    [InlineData("36", BetKind.Number, 36)]
    [InlineData("RED", BetKind.Red, BetSpot.OutsideNumber)]
    [InlineData("1-18", BetKind.LowHalf, BetSpot.OutsideNumber)]
    [InlineData("col3", BetKind.Column3, BetSpot.OutsideNumber)]
    [InlineData("2nd12", BetKind.Dozen2, BetSpot.OutsideNumber)]
    public void BetSpotParserNamesPocketsAndOutsideSpots(string text, BetKind kind, int number)
    {
        Assert.True(BetSpotParser.TryParse(text, out var spot));
        Assert.Equal(new BetSpot(kind, number), spot);
    }

    [Theory]
    [InlineData("37")]
    [InlineData("007")]
    [InlineData("-1")]
    [InlineData("green")]
    public void BetSpotParserRejectsUnknownSpots(string text) => Assert.False(BetSpotParser.TryParse(text, out _));

    [Theory]
    [InlineData("!bet red 10k", ChatCommandKind.Bet, 10_000)]
    [InlineData("  !BET   17 2k ", ChatCommandKind.Bet, 2000)]
    [InlineData("!bets", ChatCommandKind.ListBets, 0)]
    [InlineData("!Clear", ChatCommandKind.Clear, 0)]
    [InlineData("!spin", ChatCommandKind.Spin, 0)]
    [InlineData("!help", ChatCommandKind.Help, 1)]
    [InlineData("!help 99", ChatCommandKind.Help, 99)]
    public void ChatCommandParserReadsCommands(string line, ChatCommandKind kind, long amount)
    {
        Assert.True(ChatCommandParser.TryParse(line, out var command));
        Assert.Equal(kind, command.Kind);
        Assert.Equal(amount, command.Amount);
    }

    [Theory]
    [InlineData("hello")]
    [InlineData("!bet red")]
    [InlineData("!bet red 10k now")]
    [InlineData("!bet purple 10k")]
    [InlineData("!spin now")]
    [InlineData("!help 0")]
    [InlineData("!help 100")]
    [InlineData("!jackpot")]
    [InlineData("   ")]
    public void ChatCommandParserLeavesOrdinaryChat(string line) => Assert.False(ChatCommandParser.TryParse(line, out _));

    [Fact]
    public void ChatCommandParserKeepsTheSpot()
    {
        ChatCommandParser.TryParse("!bet 17 2k", out var command);
        Assert.Equal(new ChatCommand(ChatCommandKind.Bet, 2000, BetSpot.ForNumber(17)), command);
    }

    [Fact]
    public void BetLedgerRejectsAndLeavesTheLedgerAsItWas()
    {
        var ledger = new BetLedger();
        // After the spot come the amount, the step and the spin limit: 400 in steps of 100 under a
        // limit of 500 is accepted.
        Assert.Equal(BetRejection.None, ledger.TryAdd(1, Red, 400, 100, 500));
        Assert.Equal(BetRejection.NotPositive, ledger.TryAdd(1, Red, 0, 100, 500));
        Assert.Equal(BetRejection.NotMultipleOfUnit, ledger.TryAdd(1, Red, 50, 100, 500));
        // With a step of 0, every amount fails the multiple check.
        Assert.Equal(BetRejection.NotMultipleOfUnit, ledger.TryAdd(1, Red, 100, 0, 500));
        // 200 on another spot would bring the player to 600, over 500, so the limit spans all of
        // that player's spots.
        Assert.Equal(BetRejection.OverSpinLimit, ledger.TryAdd(1, BetSpot.ForNumber(3), 200, 100, 500));
        // The refused adds left the 400 untouched.
        Assert.Equal(400, ledger.TotalOf(1));
        // The limit is per player, so player 2 can still place the full 500.
        Assert.Equal(BetRejection.None, ledger.TryAdd(2, Red, 500, 100, 500));
    }

    [Fact]
    public void BetLedgerTopsUpASpotAndClearsAPlayer()
    {
        var ledger = new BetLedger();
        ledger.TryAdd(1, Red, 100, 100, 1000);
        ledger.TryAdd(1, BetSpot.Outside(BetKind.Red), 200, 100, 1000);
        ledger.TryAdd(1, BetSpot.ForNumber(5), 100, 100, 1000);
        // Two adds on red merge into 300, and spots keep the order they were first placed in.
        Assert.Equal(new[] { new PlacedBet(Red, 300), new PlacedBet(BetSpot.ForNumber(5), 100) }, ledger.BetsOf(1));

        // Clear returns the refunded total, and a second clear returns 0.
        Assert.Equal(400, ledger.Clear(1));
        Assert.Equal(0, ledger.Clear(1));
        Assert.True(ledger.IsEmpty);
    }

    [Fact]
    public void BetLedgerTakeAllEmptiesItAndKeepsTheTakenWave()
    {
        var ledger = new BetLedger();
        ledger.TryAdd(1, Red, 100, 100, 1000);
        // TakeAll empties the ledger, and bets placed afterwards do not change the taken set.
        var taken = ledger.TakeAll();
        ledger.TryAdd(1, Red, 200, 100, 1000);

        Assert.Equal(new PlacedBet(Red, 100), Assert.Single(taken[1]));
        Assert.Equal(200, ledger.TotalOf(1));
    }

    [Theory]
    [InlineData(10_000, 20_000, 1000, 10_000, 0)]
    [InlineData(12_000, 0, 5000, 0, 3)]
    [InlineData(10_000, 10_000, 1000, 0, 0)]
    [InlineData(12_000, 0, 0, 0, 0)]
    public void SettlementPaysWinsAndChargesLossesInWholeSteps(long staked, long returned, long unit, long pay, long charges)
    {
        var bets = new[] { new PlacedBet(Red, staked / 2), new PlacedBet(BetSpot.ForNumber(1), staked / 2) };
        // Only the red bet returns anything here.
        var result = Settlement.Settle(bets, bet => bet.Spot == Red ? returned : 0, unit);

        // Net is the sum returned minus the sum staked, whatever the step.
        Assert.Equal(returned - staked, result.Net);
        Assert.Equal(pay, result.PayAmount);
        Assert.Equal(charges, result.ChargeCount);
    }

    [Fact]
    public void ChatHelpClampsPagesAndUsesTheFigures()
    {
        // Page 0 reads as page 1, and page 99 as the last page, 4.
        Assert.Equal(ChatHelp.Page(1, 1000, 500_000), ChatHelp.Page(0, 1000, 500_000));
        Assert.Equal(ChatHelp.Page(4, 1000, 500_000), ChatHelp.Page(99, 1000, 500_000));
        Assert.Contains("Steps of 1,000, max 500,000/spin. More: !help 2", ChatHelp.Page(1, 1000, 500_000));
        // With a 5,000 step, 35 x 5,000 = 175,000 and 2 x 5,000 = 10,000; the spin limit does not
        // appear on this page.
        Assert.Equal(
            new[] { "Help 3/4: you win, on a 5,000 bet:", "a number: +175,000 (35x)", "a dozen or column: +10,000 (2x)", "red black odd even low high: +5,000. !help 4" },
            ChatHelp.Page(3, 5000, 1));
    }

    [Fact]
    public void BetAggregationSumsBySpotInTableOrder()
    {
        var chat = new[] { new PlacedBet(Red, 10_000), new PlacedBet(BetSpot.ForNumber(17), 2000) };
        var board = new[] { new PlacedBet(Red, 5000), new PlacedBet(BetSpot.ForNumber(3), 0), new PlacedBet(BetSpot.ForNumber(2), 1000) };

        // Null lists are skipped and zero bets dropped. Numbers come in ascending order before
        // outside spots, with red at 10,000 + 5,000 = 15,000.
        var summed = BetAggregation.SumBySpot(new IReadOnlyList<PlacedBet>[] { chat, null, board });

        Assert.Equal(new[] { new PlacedBet(BetSpot.ForNumber(2), 1000), new PlacedBet(BetSpot.ForNumber(17), 2000), new PlacedBet(Red, 15_000) }, summed);
        // A null list of sources gives an empty result.
        Assert.Empty(BetAggregation.SumBySpot(null));
    }

    [Fact]
    public void PlacementPutsTheTableInFrontAndSideways()
    {
        // Looking along yaw 90 from (10, 31, 120) puts the table 2.5 units ahead at x 12.5 at the
        // same height, turned a further 90 degrees to 180.
        var pose = PlacementMath.InFrontOf(10f, 31f, 120f, 90f);
        Assert.Equal(12.5f, pose.X, 3);
        Assert.Equal(120f, pose.Z, 3);
        Assert.Equal(180f, pose.YawDegrees, 3);
        Assert.Equal(31f, pose.Y);
        // 270 plus 90 wraps round to 0.
        Assert.Equal(0f, PlacementMath.InFrontOf(0f, 0f, 0f, 270f).YawDegrees, 3);
        // A NaN fifth argument throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => PlacementMath.InFrontOf(0f, 0f, 0f, 0f, float.NaN));
    }

    [Theory]
    [InlineData(-30f, 330f)]
    [InlineData(725f, 5f)]
    [InlineData(360f, 0f)]
    [InlineData(float.NaN, 0f)]
    [InlineData(float.PositiveInfinity, 0f)]
    public void NormalizeYawWrapsIntoOneTurn(float yaw, float expected) => Assert.Equal(expected, PlacementMath.NormalizeYaw(yaw), 3);

    [Fact]
    public void OnlyAValidCustomPoseIsUsed()
    {
        var custom = new TablePose(1f, 2f, 3f, 400f);
        // A custom yaw of 400 is returned unchanged, not wrapped.
        Assert.Equal(custom, PlacementMath.ResolveConfigured(true, custom));
        Assert.Equal(PlacementMath.DefaultPose, PlacementMath.ResolveConfigured(false, custom));
        // NaN coordinates, a height of 10,001 or an infinite yaw fall back to the default pose.
        Assert.Equal(PlacementMath.DefaultPose, PlacementMath.ResolveConfigured(true, new TablePose(float.NaN, 2f, 3f, 0f)));
        Assert.Equal(PlacementMath.DefaultPose, PlacementMath.ResolveConfigured(true, new TablePose(1f, 10_001f, 3f, 0f)));
        Assert.Equal(PlacementMath.DefaultPose, PlacementMath.ResolveConfigured(true, new TablePose(1f, 2f, 3f, float.NegativeInfinity)));
    }

    [Theory]
    [InlineData("F8", 8)]
    [InlineData(" f12 ", 12)]
    [InlineData("F1", 1)]
    [InlineData("F0", 0)]
    [InlineData("F13", 0)]
    [InlineData("F+5", 0)]
    [InlineData("Q", 0)]
    [InlineData("F", 0)]
    [InlineData(null, 0)]
    public void HotkeyParserTakesF1ToF12Only(string text, int expected)
    {
        Assert.Equal(expected != 0, HotkeyParser.TryParseFunctionKey(text, out var number));
        Assert.Equal(expected, number);
    }

    [Theory]
    [InlineData("Roulette Setup", true)]
    [InlineData("Roulette Setup(Clone)", true)]
    [InlineData("Roulette Setup (Clone)", true)]
    [InlineData("roulette setup", false)]
    [InlineData("Roulette Setup 2", false)]
    [InlineData(null, false)]
    public void PrefabNamesMatchTheTableAndItsCopies(string name, bool expected) => Assert.Equal(expected, PrefabNames.IsRouletteSetup(name));

    [Theory]
    [InlineData(5.25f, 5f)]
    [InlineData(5.259f, 5f)]
    [InlineData(5.3f, 5.3f)]
    [InlineData(5f, 5f)]
    [InlineData(9f, 9f)]
    public void SpinTimingRestoresOnlyTheDelayedTime(float received, float expected)
    {
        Assert.Equal(5.25f, SpinTiming.DelayedResultTime(5f));
        Assert.Equal(expected, SpinTiming.LocalResultTime(received, 5f));
    }

    [Fact]
    public void SpinLockRulesTellTheLockFromARealSpin()
    {
        // The lock time and the threshold itself count as locked; an ordinary time does not.
        Assert.True(SpinLockRules.IsLocked(SpinLockRules.LockedSpinTime));
        Assert.True(SpinLockRules.IsLocked(SpinLockRules.LockThreshold));
        Assert.False(SpinLockRules.IsLocked(123.4));
        // A spin counts as active only while the first time is strictly later than the second.
        Assert.True(SpinLockRules.IsRealSpinActive(105f, 104.9f));
        Assert.False(SpinLockRules.IsRealSpinActive(105f, 105f));
    }

    [Theory]
    [InlineData(1, BetKind.Column1)]
    [InlineData(34, BetKind.Column1)]
    [InlineData(35, BetKind.Column2)]
    [InlineData(36, BetKind.Column3)]
    [InlineData(0, null)]
    [InlineData(37, null)]
    public void ColumnRowsPlaceNumbersInColumns(int number, BetKind? expected) => Assert.Equal(expected, ColumnRows.ColumnOf(number));

    [Fact]
    public void HudPathsNameEveryMissingObject()
    {
        // The predicate says whether a path exists, and the missing paths come back in the order
        // of Required.
        Assert.Empty(HudPaths.FindMissing(_ => true));
        var missing = HudPaths.FindMissing(path => path != HudPaths.OddsText && path != HudPaths.ClearBetsButton);
        Assert.Equal(new[] { HudPaths.OddsText, HudPaths.ClearBetsButton }, missing);
        Assert.Equal(HudPaths.Required, HudPaths.FindMissing(_ => false));
    }
}
