/*
 * Tests of the bonus games and free spins reached from a slot theme. Each session picks the server
 * spin results through UseSpins and edits the JSON answers. It then opens a theme, spins, taps
 * cells with touch commands, and checks cell texts, win popups, the balance and the requests sent.
 * Several tests seed UnityEngine.Random so that cell layouts and splits repeat from run to run.
 * The helpers hold the shared data edits and the spin-then-tap sequence that starts a bonus game.
 */
using System.Linq;
using Assets.Scripts.Components.MiniGames;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Spin results 5 to 8 in the server data: 5 starts free spins, 6 starts the theme's bonus game
    /// with 180 coins, 7 and 8 collect tokens, 8 with the collect game's prize.
    /// </summary>
    public class MiniGameTests
    {
        /// <summary>
        /// These index into the SpinResult.json array; the second-special test reads spins[Bonus]
        /// and spins[FreeSpins] from that array directly.
        /// </summary>
        private const int FreeSpins = 5, Bonus = 6, Collect = 7, CollectPrize = 8;

        private static void OpenLockedThemes(GameSession g)
        {
            // Replaces every closedByLevel in the startup data, so themes such as g3 open without
            // the required level.
            g.EditData("GetAppStartupData.json", s => s.Replace("closedByLevel", "open"));
        }

        /// <summary>Every spin starts the bonus game with a prize of 10 free spins.</summary>
        private static void UseFreeSpinsBonus(GameSession g)
        {
            g.UseSpins(Bonus);
            // A current_bet_mult of 0 leaves no coin prize. The count pattern includes its comma,
            // so only a count of exactly 0 changes. Every quoted coins key becomes freespins. The
            // UntilItStop test later replaces this count of 10 with 21, so this helper must run
            // first.
            g.EditData("SpinResult.json", s => s.Replace("\"current_bet_mult\": 20", "\"current_bet_mult\": 0")
                .Replace("\"count\": 0,", "\"count\": 10,").Replace("\"coins\"", "\"freespins\""));
        }

        /// <summary>Spins, waits for the bonus popup, then taps to start the game.</summary>
        private static void StartBonus(GameSession game)
        {
            // The first click spins. After the wait the bonus popup must be up, and the second
            // click on the same button starts the game.
            game.Run("click _SpinBtn");
            game.Run("wait 5");
            Assert.True(game.Shows("PopupManager/BonusGamePopup", "[popup]"));
            game.Run("click _SpinBtn");
            game.Run("wait 3");
        }

        private static string Text(string path)
        {
            // Assumes the path resolves to an object that has a TMP_Text. It returns the raw text,
            // so an empty cell gives an empty string.
            return Player.Commands.Find(path).GetComponent<TMPro.TMP_Text>().text;
        }

        [Fact]
        public void FreeSpinsRunWithTheirCounterRetriggerAndCreditTheTotal()
        {
            using (var game = new GameSession(g =>
            {
                g.UseSpins(FreeSpins, 0);
                g.EditData("FreeSpinResult.json", s =>
                {
                    var items = Newtonsoft.Json.Linq.JArray.Parse(s);
                    // Builds a list of 14 results: items 1 and 2 first, then item 0 twelve times.
                    // This matches the 14 FreeSpinResult requests expected below.
                    return new Newtonsoft.Json.Linq.JArray(new[] { items[1], items[2] }.Concat(Enumerable.Repeat(items[0], 12))).ToString();
                });
            }))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                Assert.True(game.Shows("PopupManager/FreeSpinsPopup/_valueTxt", "x2"));
                game.Run("click _SpinBtn");
                game.Run("wait 1");

                // The counter starts at 10 of 10, and the retrigger raises the total to 15.
                Assert.True(game.Shows("FreeSpinsRunner/_counter", "10/10"));
                Assert.True(game.RunUntil(() => game.Shows("_retriggeredPopup", "[popup]")));
                Assert.True(game.Shows("FreeSpinsRunner/_counter", "/15"));
                game.Run("wait 1");
                game.Run("call _retriggeredPopup Close");
                Assert.True(game.RunUntil(() => game.Shows("PlayerInfo/Balance", "250,001")));

                Assert.Equal(14, game.Requests("FreeSpinResult").Length);
                Assert.Contains("\"portionId\":\"f1\"", game.Requests("FreeSpinResult")[0]);
                game.Run("wait 2");
                // Once the free spins and their popups are over, the next spin is an ordinary
                // SpinResult again, the second one in the session.
                game.Run("click _SpinBtn");
                Assert.Equal(2, game.Requests("SpinResult").Length);
            }
        }

        [Fact]
        public void PendingFreeSpinsResumeWhenTheThemeOpensAndCreditOnlyWhatIsWonAfter()
        {
            using (var game = new GameSession(g => g.EditContent("GetAppStartupData", c =>
            {
                // Copies the pending portion from FreeSpinStatus.json, renames it f9 and sets 3
                // spins left, then makes it the only free spins portion in the startup data.
                var portion = Newtonsoft.Json.Linq.JToken.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(g.DataDir, "FreeSpinStatus.json")))["content"]["portions"][0];
                portion["id"] = "f9";
                portion["value"]["currentCount"] = 3;
                c["games"]["freespins"][0]["portions"] = new Newtonsoft.Json.Linq.JArray(portion);
            })))
            {
                game.OpenTheme("g1");
                game.Run("wait 10");

                // Opening the theme resumes exactly those 3 spins under the f9 portion id, without
                // any spin click.
                Assert.Equal(3, game.Requests("FreeSpinResult").Length);
                Assert.Contains("\"portionId\":\"f9\"", game.Requests("FreeSpinResult")[0]);
            }
            // 10 won, then the theme is left (crediting it) and opened again: the rest wins nothing.
            using (var game = new GameSession(g =>
            {
                g.UseSpins(FreeSpins);
                g.EditData("FreeSpinResult.json", s =>
                {
                    var items = Newtonsoft.Json.Linq.JArray.Parse(s);
                    return new Newtonsoft.Json.Linq.JArray(new[] { items[1] }.Concat(Enumerable.Repeat(items[0], 12))).ToString();
                });
            }))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                game.Run("click _SpinBtn");
                Assert.True(game.RunUntil(() => game.Shows("WinsBlock/_currentWinText", "\"10\"")));
                game.LeaveTheme();
                game.Run("wait 3");
                Assert.True(game.Shows("PlayerInfo/Balance", "250,001"));

                game.Run("call g1/Icon OnBtnClick");
                // On reopening, the current win still shows the 10 carried over. The balance must
                // not change when the rest of the spins finish, so that 10 is not paid twice.
                Assert.True(game.Shows("WinsBlock/_currentWinText", "\"10\""));
                Assert.True(game.RunUntil(() => !GameSession.Find<Assets.Scripts.Components.FreeSpinsController>().FreeSpins));
                game.Run("wait 3");
                Assert.True(game.Shows("PlayerInfo/Balance", "250,001"));
            }
        }

        [Fact]
        public void ChooseOneShowsTheServerWinOnTheTappedCellAndPaysIt()
        {
            using (var game = new GameSession(g => g.UseSpins(Bonus, 0)))
            {
                game.OpenTheme("g1");
                StartBonus(game);
                Assert.True(game.Shows("BottomPanel(Clone)/Info", "Make your choice!"));

                // The first tap picks cell 4, which shows the server's win of 180 at once; the
                // second tap, on cell 5, shows nothing.
                game.Run("touch 4");
                game.Run("touch 5");
                Assert.Equal("180", Text("ChooseOne/4/coins_count_txt"));
                Assert.Equal("", Text("ChooseOne/5/coins_count_txt"));
                game.Run("wait 5");
                // After the wait the other cells open as non-winning.
                Assert.True(game.Shows("ChooseOne/5", "Open=True Win=False"));
                Assert.True(game.Shows("MiniGameScreen/WinPopup/WinCount", "\"180\""));

                game.Run("call WinPopup Close");
                // Closing the win popup claims the prize by its id, bonus1.
                Assert.Contains("\"prizecoinsId\":\"bonus1\"", game.Requests("CollectPrizeCoinsById").Single());
                // 250,171 is 250,000 minus the bet of 9 plus the 180 win; 180 is usedBet 9 times
                // current_bet_mult 20 from the spin data.
                Assert.True(game.RunUntil(() => game.Shows("PlayerInfo/Balance", "250,171")));
                Assert.True(game.Shows("WinsBlock/_titleText", "Win"));
            }
            // A theme whose config has no bonus special says so and still opens its bonus game.
            using (var game = new GameSession(g =>
            {
                g.UseSpins(Bonus, 0);
                // Changing the first win special's symbol type to scatter leaves the config with
                // no bonus special.
                g.EditContent("GetAppStartupData", c => c["games"]["configs"][0]["winSpecials"][0]["symbolType"] = "scatter");
            }))
            {
                game.OpenTheme("g1");
                StartBonus(game);

                Assert.Contains("[Error] GetWinSpecialsPrizes prizes for g1 and special bonus not found", game.Log);
                Assert.True(game.Shows("BottomPanel(Clone)/Info", "Make your choice!"));
            }
        }

        [Fact]
        public void BonusFreeSpinsStartFreeSpinsBackOnTheSlots()
        {
            using (var game = new GameSession(UseFreeSpinsBonus))
            {
                game.OpenTheme("g1");
                StartBonus(game);
                game.Run("touch 0");
                game.Run("wait 6");
                game.Run("call WinPopup Close");
                game.Run("wait 4");

                // The free spins prize makes one FreeSpinStatus request and starts free spins, and
                // no coin prize is claimed.
                Assert.Single(game.Requests("FreeSpinStatus"));
                Assert.NotEmpty(game.Requests("FreeSpinResult"));
                Assert.Empty(game.Requests("CollectPrizeCoinsById"));
            }
        }

        [Fact]
        public void ASecondSpecialOfTheSpinRunsWhenTheBonusGameEnds()
        {
            using (var game = new GameSession(g => g.EditData("SpinResult.json", s =>
            {
                var spins = Newtonsoft.Json.Linq.JArray.Parse(s);
                // SpinResult.json becomes a one-entry array: the bonus spin, with the free spins
                // special appended and the free spin portions copied in, so every spin returns
                // both specials.
                var bonus = spins[Bonus]["content"]["spinResult"];
                ((Newtonsoft.Json.Linq.JArray)bonus["specials"]).Add(spins[FreeSpins]["content"]["spinResult"]["specials"][0]);
                bonus["portions"] = spins[FreeSpins]["content"]["spinResult"]["portions"];
                return new Newtonsoft.Json.Linq.JArray(spins[Bonus]).ToString();
            })))
            {
                game.OpenTheme("g1");
                StartBonus(game);
                game.Run("touch 0");
                game.Run("wait 6");
                game.Run("call WinPopup Close");
                game.Run("wait 4");

                // After the bonus game closes, the free spins special runs next and shows its
                // popup.
                Assert.True(game.Shows("PopupManager/FreeSpinsPopup/_valueTxt", "x2"));
            }
        }

        [Fact]
        public void Match3OpensCellsUntilThreeOfTheRealPrizeAndTicksItsRows()
        {
            using (var game = new GameSession(g => g.UseSpins(Bonus, 0)))
            {
                game.OpenTheme("g2");
                StartBonus(game);

                // Taps cells in order until the win popup appears, at most 12 cells.
                for (int i = 0; i < 12 && !game.Shows("WinPopup", "[popup]"); i++)
                    game.Run("touch " + i);
                game.Run("wait 6");

                Assert.True(game.Shows("MiniGameScreen/WinPopup/WinCount", "\"180\""));
                // Exactly three toggles in the Combo-1 row must be ticked, and exactly three cells
                // must show 180.
                Assert.Equal(3, Player.Commands.Find("Combo-1").GetComponentsInChildren<UnityEngine.UI.Toggle>().Count(t => t.isOn));
                Assert.Equal(3, Enumerable.Range(0, 12).Count(i => Text("Match3/" + i + "/coins_count_txt") == "180"));
            }
        }

        [Fact]
        public void UntilItStopSharesAddUpToTheWinAndASecondGamePlaysAgain()
        {
            using (var game = new GameSession(g =>
            {
                OpenLockedThemes(g);
                // Each round gets a free spin status with 2 spins and a single free spin result.
                // The prize of 21 free spins replaces the 10 set by UseFreeSpinsBonus, so that
                // edit must come after it.
                g.EditContent("FreeSpinStatus", c => c["portions"][0]["value"]["currentCount"] = 2);
                g.EditData("FreeSpinResult.json", s => "[" + Newtonsoft.Json.Linq.JArray.Parse(s)[0] + "]");
                UseFreeSpinsBonus(g);
                g.EditData("SpinResult.json", s => s.Replace("\"count\": 10,", "\"count\": 21,"));
            }))
            {
                game.OpenTheme("g3");
                for (int round = 0; round < 2; round++)
                {
                    // A fixed seed for each round makes the cell layout and the split repeatable.
                    UnityEngine.Random.InitState(round == 0 ? 9 : 7);
                    StartBonus(game);
                    // All 15 cells must sit at distinct positions.
                    Assert.Equal(15, Enumerable.Range(0, 15).Select(i => Player.Commands.Find("UntilItStop/" + i).transform.position).Distinct().Count());
                    var shares = new System.Collections.Generic.List<int>();
                    // Tapping stops once any cell shows Stop!. That cell's text is skipped, and
                    // every other tapped cell adds its share to the list.
                    for (int i = 0; i < 15 && !game.Screen().Any(l => l.Contains("\"Stop!\"")); i++)
                    {
                        game.Run("touch " + i);
                        var text = Text("UntilItStop/" + i + "/freespins_count_txt");
                        if (text != "Stop!") shares.Add(int.Parse(text));
                    }

                    Assert.Equal(21, shares.Sum());
                    // Each share must be at least the integer mean; for example, with 4 shares, 21
                    // / 4 = 5, so no share may be below 5.
                    Assert.All(shares, share => Assert.True(share >= 21 / shares.Count));
                    game.Run("wait 6");
                    game.Run("call WinPopup Close");
                    // A round ends when free spins have stopped and the FreeSpinStatus request
                    // count equals the number of rounds played, so the second round is a fresh
                    // game.
                    Assert.True(game.RunUntil(() => !GameSession.Find<Assets.Scripts.Components.FreeSpinsController>().FreeSpins
                        && game.Requests("FreeSpinStatus").Length == round + 1));
                    game.Run("wait 3");
                }
            }
        }

        [Fact]
        public void TwoMultiplierSplitsTheWinIntoBaseTimesTwoMultipliersRowByRow()
        {
            using (var game = new GameSession(g => g.UseSpins(Bonus, 0)))
            {
                game.OpenTheme("g4");
                StartBonus(game);
                // Cell 7 must not open from a tap at this stage.
                game.Run("touch 7");
                Assert.DoesNotContain(game.Screen(), l => l.StartsWith("TwoMultiplier/7:") && l.Contains("Open=True"));

                game.Run("touch 2");
                game.Run("touch 6");
                game.Run("touch 12");
                // For each cell, reads the first non-empty text, including text on inactive
                // children.
                var cells = new[] { 2, 6, 12 }.Select(i => Player.Commands.Find("TwoMultiplier/" + i).GetComponentsInChildren<TMPro.TMP_Text>(true)
                    .Select(t => t.text).First(t => t.Length > 0)).ToArray();

                // The first cell holds the base and the other two hold multipliers, with the
                // leading x stripped; their product must be the 180 win, which is 9 times 20.
                Assert.Equal(180, int.Parse(cells[0]) * int.Parse(cells[1].Substring(1)) * int.Parse(cells[2].Substring(1)));
            }
            // A win of 20 splits only as 4 x1 x5: no pair whose product does not divide it.
            using (var game = new GameSession(g => { g.UseSpins(Bonus, 0); g.EditData("SpinResult.json", s => s.Replace("\"usedBet\": 9", "\"usedBet\": 1")); }))
            {
                game.OpenTheme("g4");
                UnityEngine.Random.InitState(1);
                StartBonus(game);
                foreach (var i in new[] { 2, 6, 12 }) game.Run("touch " + i);

                Assert.Equal(new[] { "4", "x1", "x5" }, new[] { 2, 6, 12 }.Select(i => Player.Commands.Find("TwoMultiplier/" + i)
                    .GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).First(t => t.Length > 0)));
            }
        }

        [Fact]
        public void CollectThemeFillsItsMeterThenPaysTheCollectGameInPayoutOrder()
        {
            using (var game = new GameSession(g =>
            {
                g.UseSpins(Collect, CollectPrize);
                // A bonusProgress of 4 of 10 shows as fill 0.40; after one collect spin the meter
                // reads 0.60.
                g.EditData("PrepareGame.json", s => s.Replace("\"bonusProgress\": null",
                    "\"bonusProgress\": {\"type\": \"collect\", \"currentProgress\": 4, \"targetProgress\": 10, \"jackpot\": 2500}"));
            }))
            {
                game.OpenTheme("g5");
                Assert.True(game.Shows("CollectBonusThemeUI/_bonusGameProgress", "fill 0.40"));
                game.Run("click _SpinBtn");
                game.Run("wait 5");
                Assert.True(game.Shows("CollectBonusThemeUI/_bonusGameProgress", "fill 0.60"));
                Assert.True(game.Shows("CollectBonusThemeUI/_bonusGameCoins", "3K"));

                game.Run("call WinCombos Stop");
                StartBonus(game);
                for (int i = 0; i < 4; i++) game.Run("touch " + i);
                // After four taps the first three cells show their multipliers in payout order,
                // x3, x2 and x1, and the total reads x7.
                Assert.Equal(new[] { "x3", "x2", "x1" }, Enumerable.Range(0, 3).Select(i => Text("Cells/" + i + "/MultiplierText")));
                Assert.Equal("x7", Text("MinigameCanvas/MultiplierBack/MultiplierText"));
                game.Run("wait 6");

                Assert.True(game.Shows("MiniGameScreen/WinPopup/WinCount", "\"30,000\""));
                game.Run("call WinPopup Close");
                // The 30,000 win is claimed by its id, collect1.
                Assert.Contains("\"prizecoinsId\":\"collect1\"", game.Requests("CollectPrizeCoinsById").Single());
            }
        }
    }
}
