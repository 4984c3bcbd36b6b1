/*
 * Drives a scripted Play session through chat commands and checks the exact chat, points and show
 * lines it prints, covering betting, help, clearing, spinning, settlement and the combined chip
 * display. Each test builds its own lobby through Lobby, so no state carries between tests. Within
 * a test, each Run call returns only the output of its own commands, which is why later assertions
 * read fresh Run results. The wheel draw is seeded, yet the settlement test still reads the drawn
 * number from the output and derives the expected net from it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RouletteRevival.Tests;

/// <summary>Chat betting, settlement and the combined chip display, from the start.</summary>
public class ChatBettingTests
{
    /// <summary>
    /// Turns a signed figure as printed in chat, such as "+20,000" or "-13,000", into a long; any
    /// other form throws and so fails the test.
    /// </summary>
    private static long Signed(string figure) =>
        long.Parse(figure, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowThousands);

    /// <summary>
    /// Optional settings lines go to the session; two players join, and the three-second wait
    /// passes the spawn delay, so the table exists before any command. The fixed seed makes the
    /// draw repeat between runs.
    /// </summary>
    private static Play Lobby(params string[] settings)
    {
        var play = new Play(settings);
        play.Run("host", "join Bob", "join Ann", "wait 3", "seed 11");
        return play;
    }

    [Fact]
    public void AChatBetIsTakenAndAnnouncedToEveryone()
    {
        var play = Lobby();
        // 10k is read as 10,000, and the public line carries the player's running total for the
        // spin.
        Assert.Contains("[chat] Roulette: Bob bet 10,000 on red (total 10,000).", play.Run("say Bob !bet red 10k"));
        // Spot names ignore case, so RED tops up the same red bet and the total becomes 15,000.
        Assert.Contains("[chat] Roulette: Bob bet 5,000 on red (total 15,000).", play.Run("say Bob !bet RED 5000"));
        // The list is private and shows the two red bets merged into one entry.
        Assert.Contains("[chat to Bob] Roulette: Your bets: 15,000 on red", play.Run("say Bob !bets"));
    }

    [Fact]
    public void BadBetsAndClearsAreAnsweredToThePlayerAlone()
    {
        var play = Lobby("ChatBetMaxPerSpin = 20000");
        play.Run("say Bob !bet red 10k");

        // 2,500 fails the 1,000 step, and the refusal goes only to the bettor.
        Assert.Contains("[chat to Bob] Roulette: bets must be multiples of 1,000.", play.Run("say Bob !bet red 2500"));
        // 10,000 already on red plus 11,000 on black would be 21,000, so the limit counts the
        // whole spin across spots.
        Assert.Contains("[chat to Bob] Roulette: the limit is 20,000 per spin.", play.Run("say Bob !bet black 11k"));
        Assert.Contains("[chat to Ann] Roulette: Your bets: no bets", play.Run("say Ann !bets"));
        play.Run("say Ann !bet 17 2k");
        // Clearing refunds the full 2,000 publicly; a second clear finds nothing and answers
        // privately.
        Assert.Contains("[chat] Roulette: Ann took back 2,000.", play.Run("say Ann !clear"));
        Assert.Contains("[chat to Ann] Roulette: You have no bets.", play.Run("say Ann !clear"));
        // The refused bets left the earlier 10,000 unchanged.
        Assert.Contains("[chat to Bob] Roulette: Your bets: 10,000 on red", play.Run("say Bob !bets"));
    }

    [Fact]
    public void HelpGoesToTheAskerWithTheWheelsFiguresAndTheLimit()
    {
        var play = Lobby("ChatBetMaxPerSpin = 20000");

        var first = play.Run("say Bob !help");
        // The first help page arrives as three private lines.
        Assert.Equal(3, Regex.Matches(first, @"\[chat to Bob\] Roulette: ").Count);
        // The last line carries the configured step and spin limit.
        Assert.Contains("[chat to Bob] Roulette: Steps of 1,000, max 20,000/spin. More: !help 2", first);
        // Page 3 prices a 1,000 bet: a straight number pays 35 times, so +35,000.
        Assert.Contains("[chat to Bob] Roulette: a number: +35,000 (35x)", play.Run("say Bob !help 3"));
        Assert.Contains("[chat to Host] Roulette: Help 1/4: !bet <spot> <amount>", play.Run("say Host !help"));
    }

    [Fact]
    public void OrdinaryChatAndDisabledChatBettingPassUntouched()
    {
        var play = Lobby();
        Assert.Contains("[chat] Bob: hello", play.Run("say Bob hello"));
        // A command missing its amount is not a command and passes through as ordinary chat under
        // the sender's name.
        Assert.Contains("[chat] Bob: !bet red", play.Run("say Bob !bet red"));
        Assert.Contains("[chat] Host: good luck", play.Run("say Host good luck"));

        // With chat betting off, even well-formed commands stay plain chat, nothing speaks as
        // Roulette and no chips are placed.
        var off = Lobby("ChatBetting = false");
        var output = off.Run("say Bob !bet red 10k", "say Host !help", "show");
        Assert.Contains("[chat] Bob: !bet red 10k", output);
        Assert.Contains("[chat] Host: !help", output);
        Assert.DoesNotContain("Roulette:", output);
        Assert.Contains("[show] chips: none", output);
    }

    [Fact]
    public void ASpinSettlesOnceAfterTheWheelStopsInPoints()
    {
        var play = Lobby();
        // 10,000 on red and 3,000 on 17 make a total stake of 13,000.
        play.Run("say Bob !bet red 10k", "say Bob !bet 17 3k");
        Assert.Contains("[chat] Roulette: Bob spins the wheel!", play.Run("say Bob !spin"));
        // While the wheel turns, new bets, clears and a second spin are refused privately, and 5.4
        // seconds in nothing has been settled yet.
        var during = play.Run("say Bob !bet red 1k", "say Bob !clear", "say Ann !spin", "wait 5.4");
        Assert.Contains("[chat to Bob] Roulette: Bets are closed while the wheel spins.", during);
        Assert.Contains("[chat to Bob] Roulette: Too late, the wheel is spinning.", during);
        Assert.Contains("[chat to Ann] Roulette: The wheel is already spinning.", during);
        Assert.DoesNotContain("[points]", during);

        // The result appears only after the further 0.2 seconds; the extra ten seconds check that
        // it is not repeated.
        var settled = play.Run("wait 0.2", "wait 10");
        // Multiline lets $ match the end of the result line, whose last group is the bettor's
        // signed net.
        var line = Regex.Match(settled, @"\[chat\] Roulette: (\d+) (red|black|green)! Bob ([+-][\d,]+)$", RegexOptions.Multiline);
        Assert.True(line.Success, settled);
        var result = int.Parse(line.Groups[1].Value);
        // Red returns 20,000 on 10,000 and 17 returns 108,000 on 3,000, minus the 13,000 staked. A
        // green 0 gives -13,000; a red number other than 17 gives +7,000.
        var expected = (Il2Cpp.RouletteTable.IsRed(result) ? 20_000 : 0) + (result == 17 ? 108_000 : 0) - 13_000;
        Assert.Equal(expected, Signed(line.Groups[3].Value));
        // The points moves must add up to exactly the announced net.
        var moved = Regex.Matches(settled, @"\[points\] Bob ([+-][\d,]+)").Sum(m => Signed(m.Groups[1].Value));
        Assert.Equal(expected, moved);
        Assert.Single(Regex.Matches(settled, "! Bob"));
        // Points start at 100,000 and change by exactly the net.
        Assert.Contains($"Bob {100_000 + expected:N0}", play.Run("show"));
    }

    [Fact]
    public void ABettorWhoLeftIsSkippedAndASpinNeedsABet()
    {
        var play = Lobby();
        // A spin with no bets on the table is refused with a hint.
        Assert.Contains("[chat to Bob] Roulette: Place a bet first (!help for how).", play.Run("say Bob !spin"));

        // Both players bet 1,000 on 0, then the second leaves after the spin has started.
        play.Run("say Bob !bet 0 1k", "say Ann !bet 0 1k", "say Bob !spin", "drop Ann");
        var settled = play.Run("wait 6");
        Assert.Matches(@"\[chat\] Roulette: \d+ \w+! Bob [+-][\d,]+\n", settled);
        // The player who left gets no result line in the settlement output.
        Assert.DoesNotContain("Ann", settled.Replace("[Roulette Revival] [Warning]", ""));
    }

    [Fact]
    public void TheTableShowsChatAndBoardBetsTogetherUntilTheResult()
    {
        var play = Lobby();
        // The board places 5,000 on RED and 2,000 on 17 alongside the chat bet.
        play.Run("say Bob !bet red 10k", "board Ann RED 5000 17 2000");
        // Chips are summed by spot and listed numbers first: red is 10,000 chat plus 5,000 board.
        Assert.Contains("[show] chips: 17 2,000, RED 15,000", play.Run("show"));
        // Clearing removes only that player's chat chips; board chips stay.
        Assert.Contains("[show] chips: 17 2,000, RED 5,000", play.Run("say Bob !clear", "show"));
        // The board line restates the board bets in full, so 17 goes and red is 5,000 chat plus
        // 5,000 board.
        Assert.Contains("[show] chips: RED 10,000", play.Run("say Bob !bet red 5k", "board Ann RED 5000", "show"));
        // Starting the spin empties the displayed chips at once.
        Assert.Contains("[show] chips: none", play.Run("say Bob !spin", "show"));
        play.Run("wait 6");
    }

    [Fact]
    public void MovingTheTableClearsChatBetsWithoutCharging()
    {
        var play = Lobby();
        // F8 moves the table while a chat bet stands.
        play.Run("say Bob !bet red 10k", "look 0 31 118 0", "key F8");
        var output = play.Run("say Ann !bets", "show");
        // Moving drops every chat bet with a public notice, and no points move.
        Assert.Contains("[chat] Roulette: The table moved, so chat bets were cleared (nothing was charged).", output);
        Assert.DoesNotContain("[points]", output);
        Assert.Contains("[chat to Bob] Roulette: Your bets: no bets", play.Run("say Bob !bets"));
    }
}
