using System.Linq;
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
                Assert.Equal(5, game.Screen().Count(l => l.Contains("_themeIconsRoot/g") && l.Contains("/Icon/_loadingText")));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("LoadingProgress"));
                Assert.Single(game.Requests("GetLevelsConfig"));
                Assert.Single(game.Requests("GetPeriodicBonusTimings"));
            }
        }

        [Fact]
        public void WithoutServerTheRequestErrorShowsThePoorConnectionPopup()
        {
            using (var game = new GameSession(serverUrl: "http://127.0.0.1:9"))
            {
                game.Run("wait 10");

                Assert.Contains(game.Log, l => l.StartsWith("[Error] [WebRequestManager] GetGameConfigCustomParameters Recive error"));
                Assert.True(game.Shows("PopupManager/_poorInternetPopup", "[popup]"));
                Assert.True(game.Shows("LoadingScreen/LoadingProgress", "fill"));
            }
        }
    }
}
