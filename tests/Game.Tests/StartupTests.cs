/*
 * Checks that startup reaches a filled lobby with player info, theme tiles and one request each
 * for levels config and bonus timings, that it still loads with altered replies or an extra
 * request manager, and that an unreachable server leaves the loading screen with the
 * poor-connection popup.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Network;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartupTests
    {
        [Fact]
        public void LobbyLoadsWithPlayerDataAndThemeTiles()
        {
            using (var game = new GameSession())
            {
                game.Run("wait 10");

                Assert.True(game.Shows("Lobby/Panel/_userName", "ID: "));
                Assert.True(game.Shows("Lobby/Panel/_buildVersion", "v1.8.602"));
                Assert.True(game.Shows("PlayerInfo/Balance", "250,000"));
                Assert.True(game.Shows("PlayerInfo/_levelText", "\"1\""));
                Assert.True(game.Shows("PlayerInfo/_expText", "50.00 %"));
                Assert.True(game.Shows("HourlyBonus/Timer", "in 01:"));
                Assert.True(game.Shows("_themeIconsRoot/g3/Icon/_avaibleText", "\"2\""));
                // Five theme tiles are expected to show a loading text.
                Assert.Equal(5, game.Screen().Count(l => l.Contains("_themeIconsRoot/g") && l.Contains("/Icon/_loadingText")));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("LoadingProgress"));
                Assert.Single(game.Requests("GetLevelsConfig"));
                Assert.Single(game.Requests("GetPeriodicBonusTimings"));
            }

            // A bare levels reply and no offer list load it too; so does a main scene with a second
            // manager, one of the two being left.
            var buildMain = (Action)typeof(Player.Scenes).GetMethod("BuildMain", BindingFlags.NonPublic | BindingFlags.Static).CreateDelegate(typeof(Action));
            // Three variants: the levels reply reduced to just its content object, the startup
            // offers set to null, and an unedited run whose main scene holds a second request
            // manager.
            foreach (var (edit, secondManager) in new (Action<GameSession>, bool)[]
            {
                (g => g.EditData("GetLevelsConfig.json", s => JObject.Parse(s)["content"].ToString()), false),
                (g => g.EditContent("GetAppStartupData", c => c["offers"] = null), false),
                (null, true),
            })
            using (var game = new GameSession(edit))
            {
                // Scene 1 is rebuilt through the private BuildMain, found by reflection, and then
                // given an extra WebRequestManager.
                if (secondManager) EngineRuntime.RegisterScene(1, () => { buildMain(); new GameObject("WebRequestManager").AddComponent<WebRequestManager>(); });
                game.Run("wait 10");

                Assert.True(game.Shows("PlayerInfo/_expText", "50.00 %"));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("LoadingProgress"));
                // Only one WebRequestManager may remain once loading is over.
                Assert.Single(UnityEngine.Object.FindObjectsOfType<WebRequestManager>());
            }
        }

        [Fact]
        public void WithoutServerTheRequestErrorShowsThePoorConnectionPopup()
        {
            // Nothing is expected to answer on port 9 of the loopback address, so every request
            // fails.
            using (var game = new GameSession(serverUrl: "http://127.0.0.1:9"))
            {
                game.Run("wait 10");

                // The first request to fail and be logged is the one for custom config parameters.
                Assert.Contains(game.Log, l => l.StartsWith("[Error] [WebRequestManager] GetGameConfigCustomParameters Recive error"));
                Assert.True(game.Shows("PopupManager/_poorInternetPopup", "[popup]"));
                // The loading screen stays up with its progress fill behind the popup.
                Assert.True(game.Shows("LoadingScreen/LoadingProgress", "fill"));
            }
        }
    }
}
