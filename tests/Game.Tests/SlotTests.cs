/*
 * Drives the slot screen of the game end to end through a scripted GameSession and checks what the
 * player sees and what the client asks the server. Each test starts a fresh session from server
 * data and picks which prepared spin results answer its spin requests. It opens theme g1 and then
 * sends text commands such as click, hold, wait and call, or runs engine time directly on the main
 * thread. It then checks three things: the rendered screen lines through Shows and Screen, the
 * requests sent through Requests, and live components found through GameSession.Find. Disposing
 * each session at the end of its using block keeps state from one scenario out of the next, which
 * is why tests that need other server data open a second session.
 */
using System.Linq;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Spin results in the server data: 0 loss, 1 one-line win of 5, 2 big win of 180 on two
    /// lines, 3 a win of 15 after two placeholders are revealed, 4 a level-up.
    /// </summary>
    public class SlotTests
    {
        /// <summary>
        /// These are indexes into the prepared spin results and are passed to UseSpins in the order
        /// the server should answer. A session with Loss, OneLine answers a third spin with Loss
        /// again, so the list starts over after its last entry.
        /// </summary>
        private const int Loss = 0, OneLine = 1, BigWin = 2, Reveal = 3, LevelUp = 4;

        /// <summary>
        /// Reads the symbol ID the spinner holds as the real result at one reel position, rather
        /// than what the reel animation shows. For example, column 0 after a loss reads 1, 2, 3 for
        /// rows 0 to 2.
        /// </summary>
        private static int SymbolAt(int column, int row)
        {
            // Find returns the live spinner of the current session, so this helper only works
            // while a theme is open.
            return GameSession.Find<BaseBarSpinner>().GetRealBar(new SpinResult.Position { column = column, row = row }).ID;
        }

        [Fact]
        public void OpeningAThemeShowsTheSlotScreenWithBetTipAndBalance()
        {
            using (var game = new GameSession())
            {
                // Lets the lobby finish loading before a theme tile is looked up.
                game.Run("wait 5");
                // A theme with no tile in the lobby opens nothing.
                UnityEngine.EngineRuntime.RunOnMainThread(() => GameSession.Find<ThemesFiller>().MoveTheme("g9"));
                // Despite the g9 move just before, g1 must still open normally.
                game.OpenTheme("g1");

                // Opening a theme must ask the server to prepare the game exactly once.
                Assert.Single(game.Requests("PrepareGame"));
                Assert.True(game.Shows("BetsBlock/_currentBetText", "Bet per line 1"));
                // The total bet is the bet per line times the 9 lines, so 1 × 9 gives 9.
                Assert.True(game.Shows("BetsBlock/_totalBetText", "\"9\""));
                Assert.True(game.Shows("WinsBlock/_tipsText", "Hold Spin"));
                Assert.True(game.Shows("PlayerInfo/Balance", "250,000"));
                // The slot field is expected to hold 15 symbol cells across its reels once the
                // theme is open.
                Assert.Equal(15, game.Screen().Count(l => l.StartsWith("SlotField/Reel") && l.Contains(": symbol ")));
                Assert.DoesNotContain(game.Screen(), l => l.StartsWith("Lobby/"));
            }
        }

        [Fact]
        public void ASpinSendsTheBetStopsOnTheResultAndCreditsTheWin()
        {
            // The first spin loses and the second wins 5 on one line.
            using (var game = new GameSession(g => g.UseSpins(Loss, OneLine)))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 3");

                Assert.Contains("\"betPerLine\":\"1.00\"", game.Requests("SpinResult")[0]);
                // The result reached the reels: column 0 holds the loss symbols 1, 2 and 3.
                Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(r => SymbolAt(0, r)));
                // The losing spin costs the total bet: 250,000 − 9 = 249,991.
                Assert.True(game.Shows("PlayerInfo/Balance", "249,991"));
                Assert.False(game.Shows("WinsBlock/_winTxtAnimator", "showWin=True"));
                Assert.True(game.Shows("WinsBlock/_tipsText", "Collect the hourly bonus"));

                // The second spin is the one-line win of 5.
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                Assert.True(game.Shows("WinsBlock/_currentWinText", "\"5\""));
                // Winning still pays the bet first: 249,991 − 9 + 5 = 249,987.
                Assert.True(game.Shows("PlayerInfo/Balance", "249,987"));
                // The spin button must become usable again once the win has been shown.
                Assert.False(game.Shows("SlotsUI/_SpinBtn", "(not interactable)"));

                // A loss after the win credits nothing again.
                game.Run("click _SpinBtn");
                // The third request is sent on the click itself, before any waiting.
                Assert.Equal(3, game.Requests("SpinResult").Length);
                game.Run("wait 4");
                // 249,987 − 9 = 249,978, so the earlier win of 5 is not paid a second time.
                Assert.True(game.Shows("PlayerInfo/Balance", "249,978"));
            }
        }

        [Fact]
        public void ASecondTapStopsTheReelsOnTheResult()
        {
            using (var game = new GameSession(g => g.UseSpins(OneLine)))
            {
                game.OpenTheme("g1");
                var spinner = GameSession.Find<BaseBarSpinner>();
                UnityEngine.EngineRuntime.RunOnMainThread(() => Player.Commands.Click(Player.Commands.Find("_SpinBtn")));
                // Only 0.2 s passes between the two taps, so the second tap lands while the reels
                // are still spinning.
                UnityEngine.EngineRuntime.Run(0.2f);
                UnityEngine.EngineRuntime.RunOnMainThread(() => Player.Commands.Click(Player.Commands.Find("_SpinBtn")));
                // A further 0.5 s is too short for a full spin, so a stopped spinner shows that
                // the tap cut the spin short.
                UnityEngine.EngineRuntime.Run(0.5f);

                Assert.False(spinner.SpinInProgres);
                // The middle row of reel 2 holds the symbol of the one-line result.
                Assert.Equal(1, SymbolAt(2, 1));
            }
        }

        [Fact]
        public void BetsMoveThroughTheLevelsBetsClampAndGoWithTheNextSpin()
        {
            using (var game = new GameSession(g => g.UseSpins(Loss)))
            {
                game.OpenTheme("g1");
                // At the lowest bet, decreasing stays at 1 per line.
                game.Run("call BetsBlock DecreaseBet");
                Assert.True(game.Shows("BetsBlock/_currentBetText", "Bet per line 1"));
                game.Run("call BetsBlock IncreaseBet");
                // One step up gives 2 per line, or 2 × 9 = 18 in total.
                Assert.True(game.Shows("BetsBlock/_totalBetText", "\"18\""));
                game.Run("call BetsBlock MaxBet");
                game.Run("call BetsBlock IncreaseBet");
                // MaxBet reaches 5 per line, and a further increase leaves it there with the plus
                // button disabled.
                Assert.True(game.Shows("BetsBlock/_currentBetText", "Bet per line 5"));
                Assert.True(game.Shows("BetsBlock/_plusBetBtn", "(not interactable)"));
                // One step down from 5 gives 2 per line here, which the next spin request must
                // carry.
                game.Run("call BetsBlock DecreaseBet");

                game.Run("click _SpinBtn");
                Assert.Contains("\"betPerLine\":\"2.00\"", game.Requests("SpinResult")[0]);
            }
        }

        [Fact]
        public void HoldingSpinRunsAutoSpinsUntilATapOrUntilTheBalanceIsShort()
        {
            using (var game = new GameSession(g => g.UseSpins(Loss)))
            {
                game.OpenTheme("g1");
                game.Run("hold _SpinBtn");
                game.Run("wait 6");
                // Six seconds of holding must give at least three spins, so auto-spins repeat
                // without further input.
                Assert.True(game.Requests("SpinResult").Length >= 3);
                // The auto-spin counter must match the number of spin requests sent so far.
                Assert.True(game.Shows("AutoSpinsRunner/_spinCounterText", "\"" + game.Requests("SpinResult").Length + "\""));

                // A tap between two spins ends them; a later hold starts them again.
                game.RunUntil(() => !GameSession.Find<BaseBarSpinner>().SpinInProgres);
                // The wait above makes this tap land between two spins, while the reels are
                // standing.
                game.Run("click _SpinBtn");
                game.Run("wait 3");
                var stopped = game.Requests("SpinResult").Length;
                game.Run("wait 5");
                Assert.Equal(stopped, game.Requests("SpinResult").Length);
                // All spins are losses at 9 each, so the balance drops by 9 for every request
                // counted.
                Assert.Equal(250000 - 9 * stopped, GameSession.Find<PlayerInfoUi>().Balance);
                // Once auto-spins end, the counter text is empty and the bet buttons work again.
                Assert.False(game.Shows("AutoSpinsRunner/_spinCounterText", "\""));
                Assert.False(game.Shows("BetsBlock/_plusBetBtn", "(not interactable)"));
                game.Run("hold _SpinBtn");
                game.Run("wait 3");
                Assert.True(game.Requests("SpinResult").Length > stopped);
            }
            using (var game = new GameSession(g =>
            {
                g.UseSpins(Loss);
                // A balance of 20 covers two spins at 9 (18) but not a third, since only 2 would
                // be left.
                g.EditData("GetAppStartupData.json", s => s.Replace("\"balance\": 250000", "\"balance\": 20"));
            }))
            {
                game.OpenTheme("g1");
                game.Run("hold _SpinBtn");
                game.Run("wait 10");

                // Auto-spins stop at the short balance instead of sending a third spin, and a
                // buy-coins popup opens.
                Assert.Equal(2, game.Requests("SpinResult").Length);
                Assert.True(game.Shows("PopupManager/BuyCoinsPopup", "[popup]"));
            }
        }

        [Fact]
        public void LeavingDuringASpinOrItsWinShowRaisesNothingAndTheThemeSpinsAgain()
        {
            using (var game = new GameSession(g => g.UseSpins(OneLine)))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                // Leaving while the reels still spin must not throw once the result arrives later.
                game.LeaveTheme();
                game.Run("wait 3");
                // Taps the lobby tile to open g1 again, the way a player would.
                game.Run("call g1/Icon OnBtnClick");
                game.Run("hold _SpinBtn");
                game.Run("wait 3");
                // This time the theme is left while auto-spins run and a win is being shown.
                game.LeaveTheme();
                game.Run("wait 3");
                game.Run("call g1/Icon OnBtnClick");
                var spins = game.Requests("SpinResult").Length;
                game.Run("click _SpinBtn");
                game.Run("wait 4");

                Assert.DoesNotContain(game.Log, l => l.StartsWith("[Exception]"));
                // After coming back twice, one tap still sends exactly one spin and shows the win
                // of 5.
                Assert.Equal(spins + 1, game.Requests("SpinResult").Length);
                Assert.True(game.Shows("WinsBlock/_currentWinText", "\"5\""));
            }
        }

        [Fact]
        public void WinPopupsFollowTheThemesWinRatesAndCloseThemselvesInAutoSpins()
        {
            using (var game = new GameSession(g => g.UseSpins(BigWin)))
            {
                game.OpenTheme("g1");
                // The queue outlives a clear while it waits, and the dropped free-spins popup
                // leaves no flag behind that would keep the next popup open.
                game.Run("call PopupManager ShowUniversalPopup Sure?");
                // This is queued behind the open universal popup and dropped by the forced close.
                game.Run("call PopupManager ShowFreeSpins false x2");
                game.Run("call PopupManager ForceCloseAllPopups");
                game.Run("call PopupManager UniversalPopupNoBtn");
                // A big-win popup must open and show its value even after that queue was cleared.
                game.Run("call PopupManager ShowBigWin 90 false");
                Assert.True(game.Shows("_bigWinPopup/_valueTxt", "\"90\""));
                game.Run("call PopupManager CloseOpenedPopup");
                Assert.DoesNotContain(game.Screen(), l => l.Contains("_bigWinPopup"));

                game.Run("click _SpinBtn");
                game.Run("wait 5");
                // A win of 180 counts as a big win under this theme's win rates.
                Assert.True(game.Shows("_bigWinPopup/_valueTxt", "\"180\""));
                game.Run("call _bigWinPopup Close");
                Assert.DoesNotContain(game.Screen(), l => l.Contains("_bigWinPopup"));

                // Raising the prepared win to 500 must lift the next popup to the mega-win level.
                game.EditData("SpinResult.json", s => s.Replace("\"win\": 180", "\"win\": 500"));
                game.Run("hold _SpinBtn");
                game.Run("wait 3");
                Assert.True(game.Shows("_megaWinPopup/_valueTxt", "\"500\""));
                // During auto-spins the mega-win popup closes on its own within these six seconds.
                game.Run("wait 6");
                Assert.DoesNotContain(game.Screen(), l => l.Contains("_megaWinPopup"));

                // A big-win sound stopped before its loop starts stays stopped when a win sound follows.
                var sounds = GameSession.Find<SoundsForUI>();
                UnityEngine.EngineRuntime.RunOnMainThread(() =>
                {
                    sounds.PlaySound(SoundsForUI.SoundType.BigWin);
                    sounds.StopPlaySound(SoundsForUI.SoundType.BigWin);
                    sounds.PlaySound(SoundsForUI.SoundType.Win);
                });
                // Runs past the point where the big-win loop would have started.
                UnityEngine.EngineRuntime.Run(1.5f);
                Assert.False(sounds.transform.Find("_bigWinLoop").GetComponent<UnityEngine.AudioSource>().isPlaying);
            }
        }

        [Fact]
        public void ALevelUpShowsItsPopupThenTheNewLevelBetsAndPrize()
        {
            using (var game = new GameSession(g => g.UseSpins(LevelUp)))
            {
                game.OpenTheme("g1");
                // The level-up result comes from a single spin.
                game.Run("click _SpinBtn");
                game.Run("wait 4");

                Assert.True(game.Shows("LevelUpPopupNewTheme/_valueTxt", "\"2\""));
                // Reaching level 2 claims the lvl2 prize exactly once.
                Assert.Contains("\"prizecoinsId\":\"lvl2\"", game.Requests("CollectPrizeCoinsById").Single());
                game.Run("call LevelUpPopupNewTheme Close");
                game.Run("wait 3");

                Assert.True(game.Shows("PlayerInfo/_levelText", "\"2\""));
                // The balance ends 5,000 above the 249,991 that one spin at 9 leaves, which comes
                // from the level-up spin and its prize together.
                Assert.True(game.Shows("PlayerInfo/Balance", "254,991"));
                game.Run("call BetsBlock MaxBet");
                // The new level allows up to 10 per line, where level 1 stopped at 5.
                Assert.True(game.Shows("BetsBlock/_currentBetText", "Bet per line 10"));
            }
            // Reaching the last level: it has no next level, and the theme spins on.
            using (var game = new GameSession(g =>
            {
                g.UseSpins(LevelUp);
                // Index 3 turns the level reached into 4, which is the last level.
                g.EditData("SpinResult.json", s => s.Replace("\"currentLevelIndex\": 1", "\"currentLevelIndex\": 3"));
            }))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                // The last level shows the plain level-up popup instead of the new-theme one.
                Assert.True(game.Shows("PopupManager/LevelUpPopup/_valueTxt", "\"4\""));
                game.Run("call LevelUpPopup Close");
                game.Run("wait 3");

                Assert.True(game.Shows("PlayerInfo/_levelText", "\"4\""));
                game.Run("click _SpinBtn");
                // The spin button still sends a second spin after the final level-up.
                Assert.Equal(2, game.Requests("SpinResult").Length);
            }
        }

        [Fact]
        public void TheSpinOMeterCountsSpinsAndPaysItsRewardWhenClaimed()
        {
            using (var game = new GameSession(g =>
            {
                g.UseSpins(Loss);
                // With a target of 13, one more spin completes the meter.
                g.EditData("CheckSpinMeterProgress.json", s => s.Replace("\"targetSpinCount\": 50", "\"targetSpinCount\": 13"));
            }))
            {
                game.OpenTheme("g1");
                // A fill of 0.92 matches 12 of 13 spins already counted.
                Assert.True(game.Shows("SpinOMeterUI/_progress", "fill 0.92"));
                game.Run("call SpinOMeterUI ShowRules");
                // Opening the rules switches the meter animator to state 2, and closing them sets
                // it back to 1.
                Assert.True(game.Shows("SpinOMeterUI/_uiAnimator", "State=2"));
                game.Run("call SpinOMeterUI CloseRules");
                Assert.True(game.Shows("SpinOMeterUI/_uiAnimator", "State=1"));

                game.Run("click _SpinBtn");
                game.Run("wait 4");
                // The thirteenth spin fills the meter and opens the free-spins bonus popup.
                Assert.True(game.Shows("PopupManager/FreeSpinsBonusPopup", "[popup]"));
                game.Run("call SpinOMeterUI ClaimBonusNow");
                game.Run("call FreeSpinsBonusPopup Close");

                // Claiming must send one reward request and then refresh the balance once.
                Assert.Single(game.Requests("ClaimSpinMeterReward"));
                Assert.Single(game.Requests("GetPlayerBalance"));
            }
        }

        [Fact]
        public void ThePayTableListsPayoutsAndLinesAndPausesTheReels()
        {
            using (var game = new GameSession())
            {
                game.OpenTheme("g1");
                game.Run("call Paytable Show");

                // The reels stay paused while the pay table is open and resume once it closes.
                Assert.True(GameSession.Find<BaseBarSpinner>().IsPaused);
                // Symbol 4 pays 20, 50 and 100, listed one per line.
                Assert.True(game.Shows("SymbolsPage/Symbol4/PayoutLine/Win", "- 20\\n- 50\\n- 100"));
                // The line grid holds one child for each of the 9 pay lines.
                Assert.Equal(9, Player.Commands.Find("LinesGrid").transform.childCount);
                game.Run("call Paytable NextPage");
                Assert.True(game.Shows("Paytable/_animator", "PT_page=2"));
                game.Run("call Paytable Close");
                Assert.False(GameSession.Find<BaseBarSpinner>().IsPaused);
            }
        }

        [Fact]
        public void LeavingCleansTheSlotScreenAndTheThemeOpensAgain()
        {
            using (var game = new GameSession(g => g.UseSpins(OneLine)))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                // Switches screens directly instead of using a leave button.
                game.Run("call ScreensManager SwitchToLobby");

                Assert.True(game.Shows("Lobby/Panel/_buildVersion", "v1.8.602"));
                // No slot field or bet panel may remain on the lobby screen.
                Assert.DoesNotContain(game.Screen(), l => l.StartsWith("SlotField") || l.StartsWith("BetsBlock"));

                game.Run("call g1/Icon OnBtnClick");
                game.Run("wait 2");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                // The reopened theme must spin again normally: a second request is sent and its
                // win of 5 is shown.
                Assert.Equal(2, game.Requests("SpinResult").Length);
                Assert.True(game.Shows("WinsBlock/_currentWinText", "\"5\""));
            }
        }

        [Fact]
        public void ARevealShowsTheRealSymbolsBeforeTheWinAndALockedTapSkipsIt()
        {
            using (var game = new GameSession(g => g.UseSpins(Reveal, Loss)))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                // One second in, the reels are in the reveal phase that comes before the win.
                game.Run("wait 1");
                Assert.True(game.Shows("Reel0/RevealBar", "symbol 3"));
                // Reel 0 shows the revealed symbol 3 on its reveal bar, next to symbol 7 on bar 1.
                Assert.True(game.Shows("Reel0/Bar1", "symbol 7"));

                // This tap falls while the spin button is locked.
                game.Run("click _SpinBtn");
                Assert.Contains(game.Log, l => l.Contains("LockSpinBtnClicked"));
                // The locked tap skips straight to the win of 15 without starting a new spin.
                Assert.True(game.Shows("WinsBlock/_currentWinText", "\"15\""));
                Assert.Single(game.Requests("SpinResult"));

                // The next spin, without placeholders, reveals nothing again.
                game.Run("wait 3");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                // The loss result puts symbol 2 in the middle row of reel 0.
                Assert.Equal(2, SymbolAt(0, 1));
                // The reveal bar must no longer show the symbol left over from the previous
                // reveal.
                Assert.False(game.Shows("Reel0/RevealBar", "symbol 3"));
            }
        }

        [Fact]
        public void TheAutoTestPausesAndUnpausesAutoSpinsWithoutBreakingThem()
        {
            using (var game = new GameSession(g => g.UseSpins(Loss)))
            {
                game.OpenTheme("g1");
                game.Run("hold _SpinBtn");
                // The auto test runs while auto-spins are already active.
                game.Run("call AutoTestSpinner Run");
                game.Run("wait 5");
                // The auto test must reach its complete status within five seconds.
                Assert.True(game.Shows("_statusTxt", "Complete"));

                var spins = game.Requests("SpinResult").Length;
                game.Run("wait 8");
                // At least two more spins in eight seconds show that auto-spins are still running
                // after the test paused and resumed them.
                Assert.True(game.Requests("SpinResult").Length >= spins + 2);
            }
        }
    }
}
