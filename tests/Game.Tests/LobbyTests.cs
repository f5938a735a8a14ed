/*
 * Tests that start the game in a GameSession, drive it with text commands such as wait, click and
 * call, and check the screen, the requests the game sent, the log, and the files and PlayerPrefs
 * it leaves behind. A session's setup callback edits the server's JSON data before startup, and
 * some tests edit it again mid-session. They cover the startup version checks, the offline popup,
 * the hourly bonus countdown, theme pack downloads and their cache, locked themes, settings and
 * high levels. Tests that check state across restarts pass one temporary directory as
 * persistentDir, so a later session sees what an earlier one saved.
 */
using System.IO;
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// Rewrites the startup config text with plain string replacements. String.Replace leaves
        /// the text unchanged when a pattern is absent, so each pattern must match the data file
        /// exactly, including the minimum of 1.8.602 and the empty url, or the setting silently
        /// keeps its old value.
        /// </summary>
        private static void SetVersion(GameSession game, string minimal, bool beta, string url)
        {
            game.EditData("GetGameConfigCustomParameters.json", s => s
                .Replace("\"minimalClientVersion\": \"1.8.602\"", "\"minimalClientVersion\": \"" + minimal + "\"")
                .Replace("\"url\": \"\"", "\"url\": \"" + url + "\"")
                .Replace("\"enable\": false", "\"enable\": " + (beta ? "true" : "false")));
        }

        [Fact]
        public void AnOlderClientEndsOnTheUpdatePopupWithItsFallbackText()
        {
            // With the minimum raised to 1.9.0 the game is expected to stop at the update popup,
            // with no GetAppStartupData request and no loading progress on screen.
            using (var game = new GameSession(g => SetVersion(g, "1.9.0", false, "")))
            {
                game.Run("wait 5");

                Assert.True(game.Shows("_gameUpdatePopup/_valueTxt", "Please update"));
                Assert.Empty(game.Requests("GetAppStartupData"));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("LoadingProgress"));
            }
        }

        [Fact]
        public void ANewerClientFollowsTheBetaServerAndStopsWithoutItsUrl()
        {
            // The beta server is a second StandInServer over the default data, so it answers
            // GetAppStartupData with the same 250,000 balance that the PlayerInfo/Balance check
            // expects.
            using (var beta = new StandInServer(StandInServer.FindDefaultDataDir()) { Log = null })
            {
                beta.Start();
                using (var game = new GameSession(g => SetVersion(g, "1.8.0", true, beta.Url)))
                {
                    game.Run("wait 10");

                    // The startup data must come from the beta server alone; none of it comes from
                    // the session's own server.
                    Assert.Empty(game.Requests("GetAppStartupData"));
                    Assert.Contains(beta.RequestsSnapshot(), r => r.StartsWith("GetAppStartupData"));
                    Assert.True(game.Shows("PlayerInfo/Balance", "250,000"));
                }
            }
            // The beta flag is on but the URL is empty, so startup is expected to log the error
            // and go no further.
            using (var game = new GameSession(g => SetVersion(g, "1.8.0", true, "")))
            {
                game.Run("wait 5");

                Assert.Contains(game.Log, l => l.Contains("Beta server enabled, but not set URL!"));
                Assert.Empty(game.Requests("GetAppStartupData"));
            }
        }

        [Fact]
        public void OfflineStartShowsNoInternetAndRepeatLoadsTheLobbyOnceOnline()
        {
            using (var game = new GameSession())
            {
                // Reachability is set before the first wait, so the very first check already sees
                // no connection and no config request is sent.
                Application.internetReachability = NetworkReachability.NotReachable;
                game.Run("wait 5");
                Assert.True(game.Shows("_noInternetPopup/_valueTxt", "No Internet connection"));
                Assert.Empty(game.Requests("GetGameConfigCustomParameters"));

                // Restoring the connection is not enough on its own; the Repeat call starts the
                // retry, and its button stays non-interactable while the retry runs.
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                game.Run("call CheckInternetConnection Repeat");
                Assert.True(game.Shows("CheckInternetConnection/_repeatBtn", "(not interactable)"));
                game.Run("wait 5");

                Assert.True(game.Shows("PlayerInfo/Balance", "250,000"));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("_noInternetPopup"));
            }
        }

        [Fact]
        public void HourlyBonusCountsDownToTheReadyStateWhoseButtonOpensTheCashier()
        {
            // Cutting the timeout from 120 to 1 lets the countdown finish within the test.
            using (var game = new GameSession(g => g.EditData("GetPeriodicBonusTimings.json", s => s.Replace("\"timeout\": 120", "\"timeout\": 1"))))
            {
                game.Run("wait 5");
                // After 5 seconds the one-second countdown may already be over, so either the
                // counting state 2 or the ready state 3 is accepted.
                Assert.True(game.Shows("HourlyBonus/_bottomPanelAnimator", "state=2") || game.Shows("HourlyBonus/_bottomPanelAnimator", "state=3"));

                Assert.True(game.RunUntil(() => game.Shows("HourlyBonus/_bottomPanelAnimator", "state=3")));
                Assert.DoesNotContain(game.Screen(), l => l.StartsWith("HourlyBonus/Timer"));

                game.Run("click HourlyBonus/_getBonusBtn");
                Assert.True(game.Shows("PopupManager/BuyCoinsPopup", "[popup]"));
                Assert.Single(game.Requests("GetCashier"));
            }
        }

        [Fact]
        public void ADownloadedThemeIsCachedReadyAfterRestartAndDroppedWhenTheServerPackChanges()
        {
            // The prefs directory outlives each session, so the three sessions below share one
            // pack cache.
            var prefs = Directory.CreateTempSubdirectory("prefs").FullName;
            string data;
            using (var game = new GameSession(persistentDir: prefs))
            {
                data = game.DataDir;
                game.Run("wait 5");
                game.Run("call g1/Icon OnBtnClick");

                Assert.True(game.Shows("g1/Icon/_loadingText", "100%"));
                Assert.True(game.Shows("g1/Icon/_animator", "State=1"));
                // Both the theme pack g1 and its mini-game pack mg_g1 are stored under Packs.
                Assert.True(File.Exists(Path.Combine(prefs, "Packs", "g1")) && File.Exists(Path.Combine(prefs, "Packs", "mg_g1")));
                // This holds only when the two flags add up to 2, e.g. 1 + 1 - 1 = 1; with only
                // one flag set the result would be 0.
                Assert.Equal(1, PlayerPrefs.GetInt("g1_ThemeDownloaded") + PlayerPrefs.GetInt("g1_MGDownloaded") - 1);
            }
            using (var game = new GameSession(persistentDir: prefs))
            {
                game.Run("wait 5");
                // After the restart the cached pack is found again and the tile is ready at once,
                // in State=1.
                Assert.True(game.Shows("g1/Icon/_animator", "State=1"));

                File.SetLastWriteTimeUtc(Path.Combine(game.DataDir, "res/s1/AssetBundles/Android/ETC2RGBA.theme/g1"), System.DateTime.UtcNow.AddDays(1));
            }
            // The server's g1 pack gets a write time one day ahead before startup. The test
            // expects the cached copy to be judged old and deleted, and the tile to fall back to
            // State=3, which needs a download.
            using (var game = new GameSession(g => File.SetLastWriteTimeUtc(Path.Combine(g.DataDir, "res/s1/AssetBundles/Android/ETC2RGBA.theme/g1"), System.DateTime.UtcNow.AddDays(1)), persistentDir: prefs))
            {
                game.Run("wait 5");

                Assert.Contains("[Log] Theme pack for g1 is old, deleted", game.Log);
                Assert.False(File.Exists(Path.Combine(prefs, "Packs", "g1")));
                Assert.True(game.Shows("g1/Icon/_animator", "State=3"));
            }
        }

        [Fact]
        public void ASecondStartShowsWhatTheServersIconsPackHoldsNow()
        {
            var prefs = Directory.CreateTempSubdirectory("prefs").FullName;
            // The first session only fills the prefs directory with what startup loaded.
            using (var game = new GameSession(persistentDir: prefs))
                game.Run("wait 5");
            using (var game = new GameSession(g =>
            {
                // Both the icons bundle and the startup label change from Hot to Sale, so the
                // second start has to use the new server pack, not the copy saved by the first
                // run.
                g.EditData("res/s1/AssetBundles/Android/ETC2RGBA.lobby/icons", s => s.Replace("\"StateId\": \"Hot\"", "\"StateId\": \"Sale\""));
                g.EditData("GetAppStartupData.json", s => s.Replace("\"label\": \"Hot\"", "\"label\": \"Sale\""));
            }, persistentDir: prefs))
            {
                game.Run("wait 5");

                Assert.True(game.Shows("g2/Icon/_labelText", "Sale"));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("LoadingProgress"));
            }
        }

        [Fact]
        public void AFailedDownloadShowsTheErrorAndTheTileCanTryAgain()
        {
            var pack = "res/s1/AssetBundles/Android/ETC2RGBA.minigame/mg_g2";
            // Moving the mini-game pack out of the data directory makes its download fail, which
            // the test expects to show as a 404 error.
            using (var game = new GameSession(g => File.Move(Path.Combine(g.DataDir, pack), Path.Combine(g.DataDir, "saved"))))
            {
                game.Run("wait 5");
                game.Run("call g2/Icon OnBtnClick");

                Assert.True(game.Shows("PopupManager/_errorPopup/_valueTxt", "404"));
                // A failed download leaves the tile in State=3, so another click retries it.
                Assert.True(game.Shows("g2/Icon/_animator", "State=3"));

                // Putting the pack back lets the same tile download on the next click.
                File.Move(Path.Combine(game.DataDir, "saved"), Path.Combine(game.DataDir, pack));
                game.Run("call g2/Icon OnBtnClick");
                Assert.True(game.Shows("g2/Icon/_animator", "State=1"));
            }
        }

        [Fact]
        public void ALockedThemeShowsItsLevelAndOpensOnReturnToTheLobbyOnceReached()
        {
            using (var game = new GameSession())
            {
                game.Run("wait 5");
                // In the default data g3 is locked by level; it shows the required level 2 and
                // State=2.
                Assert.True(game.Shows("g3/Icon/_avaibleText", "\"2\""));
                Assert.True(game.Shows("g3/Icon/_animator", "State=2"));

                game.Run("call g3/Icon OnBtnClick");
                Assert.True(game.Shows("g3/Icon/_lockedIcon/LockedAnimator", "IsOpen=True"));

                // The status is edited mid-session, so only a later GetGameStatuses request can
                // see the change.
                game.EditData("GetGameStatuses.json", s => s.Replace("closedByLevel", "open"));
                game.Run("call ScreensManager SwitchToLobby");
                // There is exactly one GetGameStatuses request in the session, and the tile
                // reaching State=3 shows it was made on the return to the lobby, after the edit.
                Assert.Single(game.Requests("GetGameStatuses"));
                Assert.True(game.Shows("g3/Icon/_animator", "State=3"));
            }
        }

        [Fact]
        public void SettingsKeepTheSoundChoiceOpenAddressesAndClearTheCache()
        {
            var prefs = Directory.CreateTempSubdirectory("prefs").FullName;
            using (var game = new GameSession(persistentDir: prefs))
            {
                game.Run("wait 5");
                // The first ShowOptionsPopup call opens the options and the second call closes
                // them, which the ShowOptions=False check relies on.
                game.Run("call PopupManager ShowOptionsPopup");
                Assert.True(game.Shows("PopupManager/_topPanelAnimator", "ShowOptions=True"));
                // The second session expects the sound to have been saved as off after these
                // toggle steps.
                game.Run("click SettingsUI/_soundToogle");
                game.Run("call SettingsUI OnSoundToogle");
                game.Run("call SettingsUI RateUs");
                game.Run("call SettingsUI Feedback");
                game.Run("call PopupManager ShowOptionsPopup");

                Assert.True(game.Shows("PopupManager/_topPanelAnimator", "ShowOptions=False"));
                // RateUs and Feedback are checked through the OpenURL lines they leave in the log:
                // one market link and one mailto address.
                Assert.Contains(game.Log, l => l.StartsWith("[OpenURL] market://details?id="));
                Assert.Contains(game.Log, l => l.StartsWith("[OpenURL] mailto:"));
            }
            using (var game = new GameSession(persistentDir: prefs))
            {
                game.Run("wait 5");
                Assert.True(game.Shows("SettingsUI/_soundToogle", "[off]"));
                // A theme download is started first, so ClearCache has packs and prefs to remove.
                game.Run("call g1/Icon OnBtnClick");

                game.Run("call SettingsUI ClearCache");
                game.Run("wait 2");

                // ClearCache removes the Packs directory and the saved prefs, including the sound
                // setting, and then asks the application to quit.
                Assert.False(Directory.Exists(Path.Combine(prefs, "Packs")));
                Assert.False(PlayerPrefs.HasKey("MusicAndSoundEnable") || PlayerPrefs.HasKey("g1_ThemeDownloaded"));
                Assert.True(Application.QuitRequested);
            }
        }

        [Fact]
        public void APlayerAboveTheLastLevelThresholdStillFinishesLoading()
        {
            // An experience of 30000 lies past the last level threshold; the player is expected to
            // show level 4 and loading to finish with all five tiles.
            using (var game = new GameSession(g => g.EditData("GetAppStartupData.json", s => s.Replace("\"experience\": 500", "\"experience\": 30000"))))
            {
                game.Run("wait 10");

                Assert.True(game.Shows("PlayerInfo/_levelText", "\"4\""));
                Assert.Equal(5, game.Screen().Count(l => l.Contains("/Icon/_loadingText")));
            }
        }
    }
}
