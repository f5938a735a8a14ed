/*
 * Drives a scripted GameSession through Facebook login and logout, friend gifts, leaderboards, app
 * and Firebase invites and push notifications, then checks on-screen text, recorded server
 * requests and log lines. Server replies are altered before a session starts through EditData, and
 * device Facebook data through Device, whose folder becomes the session's persistent directory.
 * Several tests open a second session on the same persistent directory to check what a restart
 * keeps. LogIn and Texts are shared by the tests: LogIn waits and then invokes the login handler,
 * and Texts filters the screen dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.UI.FacebookUI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Facebook (the stand-in's user f1 with friends f2, f3, f4), gifts, leaderboards, invites and
    /// pushes, on the server data made for them.
    /// </summary>
    public class SocialTests
    {
        /// <summary>A device whose Facebook data (the stand-in's file) is edited.</summary>
        private static string Device(Func<string, string> edit)
        {
            // A new temporary folder on each call keeps one test's saved preferences out of
            // another's.
            var dir = Directory.CreateTempSubdirectory("prefs").FullName;
            // The edit is a plain string replace on the facebook.json next to the test assembly,
            // so if its search text is absent the file is copied unchanged and the test runs on
            // default data.
            File.WriteAllText(Path.Combine(dir, "facebook.json"), edit(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "facebook.json"))));
            return dir;
        }

        private static void LogIn(GameSession game)
        {
            // Same six-unit wait the other tests use before touching the lobby; the login handler
            // is called directly rather than through a click.
            game.Run("wait 6");
            game.Run("call Facebook OnLoginBtnPressed");
            game.Run("wait 1");
        }

        /// <summary>What the objects whose path ends so show, in order.</summary>
        private static string[] Texts(GameSession game, string pathEnd)
        {
            // Screen lines read "path: value"; the first split matches the path suffix, and the
            // two-part split keeps a value that itself contains ": " whole, so `_fbUserId: "FB ID:
            // f1"` yields FB ID: f1 once the quotes are trimmed; results keep screen order.
            return game.Screen().Where(l => l.Split(": ")[0].EndsWith(pathEnd)).Select(l => l.Split(": ", 2)[1].Trim('"')).ToArray();
        }

        [Fact]
        public void LoginSendsTheTokenPaysTheBonusShowsGiftsAndIsRestoredUntilLogout()
        {
            string dir;
            // The balance reply is raised by exactly 5,000 so the balance shown after login
            // matches the bonus the popup reports.
            using (var game = new GameSession(g => g.EditData("GetPlayerBalance.json", s => s.Replace("250000", "255000"))))
            {
                dir = game.PersistentDir;
                LogIn(game);

                Assert.Contains("\"token\":\"EAAStandInTokenF1\"", game.Requests("GetSocialAccount").Single());
                Assert.True(game.Shows("_universalOneBtnPopup/_valueTxt", "You got 5,000 coins"));
                // The balance is checked only after a further wait, once the popup has been shown.
                game.Run("wait 2");
                Assert.True(game.Shows("PlayerInfo/Balance", "255,000"));
                Assert.Equal(new[] { "2" }, Texts(game, "GiftsBadge/Count"));
                Assert.True(game.Shows("Lobby/Panel/_fbUserId", "FB ID: f1"));
                // The toggle reads [off] while logged in and [on] after logout, as the second
                // session checks.
                Assert.True(game.Shows("_fbToogle", "[off]"));
            }
            // Same persistent directory and default replies, so anything login-related here comes
            // from what the first session saved.
            using (var game = new GameSession(persistentDir: dir))
            {
                game.Run("wait 7");
                // One social-account request without any login call shows the saved login being
                // restored at startup.
                Assert.Single(game.Requests("GetSocialAccount"));
                Assert.True(game.Shows("_fbLoginBtnAnimator", "Status=2"));

                // Clicking the toggle while restored logs out, which resets the button status,
                // restores the login label and removes the gifts badge.
                game.Run("click _fbToogle");
                Assert.True(game.Shows("_fbLoginBtnAnimator", "Status=1"));
                Assert.True(game.Shows("Facebook/Panel/CoinsForLogin/Text", "Login"));
                Assert.Empty(Texts(game, "GiftsBadge/Count"));
                Assert.True(game.Shows("_fbToogle", "[on]"));
            }
        }

        [Fact]
        public void TheSettingsToggleLogsInOnTheSlotScreenAndTheLobbyThenShowsTheFbId()
        {
            using (var game = new GameSession())
            {
                // The toggle is used inside a theme, not the lobby, to show that login works from
                // the slot screen too.
                game.OpenTheme("g1");
                game.Run("click _fbToogle");
                game.Run("wait 1");
                Assert.Single(game.Requests("GetSocialAccount"));
                Assert.True(game.Shows("_fbToogle", "[off]"));

                // The Facebook id label is checked only after returning to the lobby.
                game.LeaveTheme();
                Assert.True(game.Shows("Lobby/Panel/_fbUserId", "FB ID: f1"));
            }
        }

        [Fact]
        public void ACancelledLoginSendsNothingAndPutsTheToggleBack()
        {
            // The device data asks for the login to be cancelled, so no token ever reaches the
            // server.
            using (var game = new GameSession(persistentDir: Device(s => s.Replace("\"cancelLogin\": false", "\"cancelLogin\": true"))))
            {
                game.Run("wait 6");
                game.Run("click _fbToogle");
                // Opening friends without a login leaves the friends block in state 2.
                game.Run("call Facebook OnOpenFriendsBtn");

                Assert.Empty(game.Requests("GetSocialAccount"));
                Assert.True(game.Shows("_fbToogle", "[on]"));
                Assert.True(game.Shows("Facebook/Panel/FriendsBlock", "State=2"));
            }
        }

        [Fact]
        public void AGiftToAFriendStartsItsCooldownOnceAndARefusedOneShowsTheFailure()
        {
            // The reply becomes a two-element array: the first keeps status complete with its
            // cooldown cut from 86400000 to 5000, and the second has every "complete" turned into
            // "limit" and cooldown 0, so the first send succeeds and the second is refused.
            using (var game = new GameSession(g => g.EditData("SendGift.json", s =>
                "[" + s.Replace("86400000", "5000") + "," + s.Replace("complete", "limit").Replace("86400000", "0") + "]")))
            {
                LogIn(game);
                game.Run("call Facebook OnOpenFriendsBtn");
                Assert.Equal(new[] { "Bella Reed", "Chris Dale", "Dana Moss" }, Texts(game, "FriendSlot(Clone)/_name"));
                Assert.Equal(new[] { "<picture f2>", "<picture f3>", "<picture f4>" }, Texts(game, "FriendSlot(Clone)/_avatar"));

                // Calling SendGift on the clone selects a friend slot; the panel's SendGift then
                // sends to it, which here is f2.
                game.Run("call FriendSlot(Clone) SendGift");
                game.Run("call Facebook SendGift");
                Assert.Contains("\"userId\":\"f1\",\"friendId\":\"f2\"", game.Requests("SendGift").Single());
                Assert.True(game.Shows("_universalOneBtnPopup/_valueTxt", "Gift sent!"));

                // Five seconds of game time pass in well under five real ones.
                game.Run("wait 6");
                // Selecting the same friend again must keep the send button disabled and show a
                // countdown; matching only "00:0" accepts any remaining time under ten seconds.
                game.Run("call FriendSlot(Clone) SendGift");
                Assert.True(game.Shows("Facebook/Panel/_sendGiftButton", "(not interactable)"));
                Assert.True(game.Shows("_giftsInfoText", "Next gift to this friend will be available in 00:0"));

                // Index 2 is the third friend slot, f4, and it is selected on the main thread
                // because engine components are used from there.
                var dana = GameSession.Find<FriendsUI>().GetComponentsInChildren<FriendUI>()[2];
                EngineRuntime.RunOnMainThread(dana.SendGift);
                game.Run("call Facebook SendGift");
                // The second recorded request targets f4 and receives the refused reply, which
                // shows the error popup.
                Assert.Contains("\"friendId\":\"f4\"", game.Requests("SendGift")[1]);
                Assert.True(game.Shows("_errorPopup/_valueTxt", "The gift could not be sent"));
            }
        }

        [Fact]
        public void UsingAReceivedGiftCreditsTheBalanceAndDropsTheBadge()
        {
            using (var game = new GameSession(g =>
            {
                // Marking the login reward as already used keeps login from paying a bonus, so no
                // balance request happens until a gift is used.
                g.EditData("GetSocialAccount.json", s => s.Replace("\"alreadyUsed\": false", "\"alreadyUsed\": true"));
                // 250000 plus the 1,000 gift gives the 251000 the balance shows after the gift is
                // used.
                g.EditData("GetPlayerBalance.json", s => s.Replace("250000", "251000"));
            }))
            {
                LogIn(game);
                Assert.Empty(game.Requests("GetPlayerBalance"));
                game.Run("call Facebook OnOpenGiftsBtn");
                Assert.Equal(new[] { "Bella Reed", "Dana Moss" }, Texts(game, "GiftSlot(Clone)/_name"));
                Assert.Equal(new[] { "1,000", "1,000" }, Texts(game, "GiftSlot(Clone)/_coins"));

                // Using the first gift slot sends only gift1; the list shrinks to the other gift
                // and the badge drops from 2 to 1.
                game.Run("call GiftSlot(Clone) Recive");
                Assert.Contains("\"giftIds\":[\"gift1\"]", game.Requests("UseGifts").Single());
                Assert.Equal(new[] { "Dana Moss" }, Texts(game, "GiftSlot(Clone)/_name"));
                Assert.Equal(new[] { "1" }, Texts(game, "GiftsBadge/Count"));
                game.Run("wait 2");
                Assert.True(game.Shows("PlayerInfo/Balance", "251,000"));
            }
        }

        [Fact]
        public void LeaderboardTabsAskTheirModeRankTheRowsAndTheClosedPopupGoes()
        {
            using (var game = new GameSession())
            {
                game.Run("wait 6");
                game.Run("call Facebook OnLeaderboardBtn");
                // The all toggle is clicked before the tab handler is called, and the resulting
                // request asks for mode all.
                game.Run("click _sortAllTogle");
                game.Run("call Facebook SwitchLeaderboardTab");
                Assert.Contains("\"mode\":\"all\"", game.Requests("GetLeaderboard").Single());
                Assert.Equal(new[] { "1", "2", "3" }, Texts(game, "LeaderboardRow(Clone)/_place"));
                Assert.Equal(new[] { "Max Winner", "Bella Reed", "Guest 4411" }, Texts(game, "LeaderboardRow(Clone)/_name"));
                Assert.Equal(new[] { "9800000", "990000", "640000" }, Texts(game, "LeaderboardRow(Clone)/_score"));

                game.Run("click _sortAllTogle");
                // Switching to friends before any login writes the null-id log line and sends no
                // second leaderboard request.
                game.Run("click _sortFriendsTogle");
                game.Run("call Facebook SwitchFriendsLeaderboardTab");
                Assert.Single(game.Requests("GetLeaderboard"));
                Assert.Contains(game.Log, l => l.Contains("GetLeaderboard _fbUserId is null!"));

                game.Run("call Facebook OnLoginBtnPressed");
                // After login the friends request carries token, user id and mode friends, and the
                // rows come back in the reply's order.
                game.Run("call Facebook SwitchFriendsLeaderboardTab");
                Assert.Contains("\"token\":\"EAAStandInTokenF1\",\"userId\":\"f1\",\"mode\":\"friends\"", game.Requests("GetLeaderboard")[1]);
                Assert.Equal(new[] { "Bella Reed", "Alex Player", "Dana Moss" }, Texts(game, "LeaderboardRow(Clone)/_name"));

                // Closing removes the popup from the screen dump entirely.
                game.Run("call Facebook CloseLeaderboard");
                Assert.DoesNotContain(game.Screen(), l => l.Contains("LeaderboardPopup"));
            }
        }

        [Fact]
        public void AnInviteAppLinkPaysTheThankYouPrizeOnlyWhileUnusedAndInvitesGoThroughFacebook()
        {
            // A non-empty app link makes startup ask the server about the invite prize.
            var device = Device(s => s.Replace("\"appLink\": \"\"", "\"appLink\": \"richslots://start?from=fb\""));
            using (var game = new GameSession(persistentDir: device))
            {
                game.Run("wait 6");
                Assert.Single(game.Requests("EnquireInvitePrize"));
                Assert.True(game.Shows("_universalOneBtnPopup/_valueTxt", "Thanks for inviting friends! You got 25,000 coins"));
                // The paid prize triggers exactly one balance refresh.
                Assert.Single(game.Requests("GetPlayerBalance"));

                game.Run("call Facebook SendInvite");
                // Sending an invite goes through Facebook and is only logged, with the app link it
                // uses.
                Assert.Contains(game.Log, l => l.Contains("[Facebook] App invite https://fb.me/APP_LINK_ID"));
            }
            // The same device keeps its app link; every "false" in the prize reply becomes "true",
            // so the prize counts as used and nothing is paid or shown.
            using (var game = new GameSession(g => g.EditData("EnquireInvitePrize.json", s => s.Replace("false", "true")), persistentDir: device))
            {
                game.Run("wait 6");
                Assert.Single(game.Requests("EnquireInvitePrize"));
                Assert.Empty(game.Requests("GetPlayerBalance"));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("_universalOneBtnPopup"));
            }
        }

        [Fact]
        public void FirebaseInvitesCarryTheServerTokenAndAReceivedOneIsRedeemedAfterLoading()
        {
            using (var game = new GameSession(g => g.EditData("GetPlayerBalance.json", s => s.Replace("250000", "275000"))))
            {
                game.Run("wait 2");
                // Two waits into startup the loading screen is still up, so the invite below
                // arrives during loading.
                Assert.True(GameSession.Find<ScreensManager>().IsLoading);
                // The token is taken from the token parameter in the link, inv7 here, and sent
                // when the prize is redeemed.
                EngineRuntime.RunOnMainThread(() => Firebase.Invites.FirebaseInvites.StandInReceive("i7", new Uri("https://invites.example/link&token=inv7")));
                game.Run("wait 8");
                // Each recorded request begins with its method name, so the first space-separated
                // word orders them for the check below.
                var requests = game.Server.RequestsSnapshot().Select(r => r.Split(' ')[0]).ToList();
                // Redemption is expected after the spin meter request, that is after loading
                // rather than when the invite arrived.
                Assert.True(requests.IndexOf("UseFirebaseInvitePrize") > requests.IndexOf("CheckSpinMeterProgress"));
                Assert.Contains("\"token\":\"inv7\"", game.Requests("UseFirebaseInvitePrize").Single());
                Assert.True(game.Shows("_universalOneBtnPopup/_valueTxt", "You got 25,000 coins for the invitation!"));
                // The balance reply raised to 275000 matches the 25,000 invitation prize.
                Assert.True(game.Shows("PlayerInfo/Balance", "275,000"));

                // Sending invites first asks the server for a token, inv1, which then appears in
                // both the deep link and the referral parameters.
                game.Run("call FirebaseInvites SendInvite");
                Assert.Single(game.Requests("SetFirebaseInvitePrize"));
                Assert.Contains(game.Log, l => l.Contains("deep link https://invites.example/link&token=inv1, referral {token=inv1}"));
                Assert.True(game.Shows("_universalOneBtnPopup/_valueTxt", "Invitations sent!"));

                EngineRuntime.RunOnMainThread(() => Firebase.Invites.FirebaseInvites.StandInError("link expired"));
                // The expected text holds a literal backslash-n, since "\\n" in C# is two
                // characters.
                Assert.True(game.Shows("_universalOneBtnPopup/_valueTxt", "Invitation failed\\nlink expired"));
            }
        }

        [Fact]
        public void PushToggleUnregistersAndRegistersAndAnOpenedPushOpensTheCashierAfterLoading()
        {
            string dir;
            using (var game = new GameSession())
            {
                dir = game.PersistentDir;
                // Push notifications are switched on in saved preferences before loading ends.
                PlayerPrefs.SetInt("Pushes", 1);
                game.Run("wait 2");
                Assert.True(GameSession.Find<ScreensManager>().IsLoading);
                EngineRuntime.RunOnMainThread(() =>
                {
                    // A notification without uiAction only logs that it lacks one; the second asks
                    // for the coin shop.
                    OneSignal.StandInOpenNotification(new Dictionary<string, object> { { "campaign", "spring" } });
                    OneSignal.StandInOpenNotification(new Dictionary<string, object> { { "uiAction", "showBuyCoins" } });
                });
                Assert.True(game.RunUntil(() => !GameSession.Find<ScreensManager>().IsLoading));
                // The coin shop is not opened when loading ends but one wait later.
                Assert.DoesNotContain(game.Screen(), l => l.Contains("BuyCoinsPopup"));
                game.Run("wait 1");
                Assert.True(game.Shows("BuyCoinsPopup", "[popup]"));
                Assert.Contains(game.Log, l => l.Contains("Additional Data is not contains uiAction"));

                // With pushes already on, startup sends no registration.
                Assert.Empty(game.Requests("RegisterPushUser"));
                game.Run("click _pushToogle");
                // The click flips the toggle and the handler reads it, so switching off
                // unregisters once.
                game.Run("call SettingsUI OnPushToogle");
                Assert.Single(game.Requests("UnregisterPushUser"));
            }
            using (var game = new GameSession(persistentDir: dir))
            {
                game.Run("wait 6");
                // The off state survives the restart and no registration is sent at startup.
                Assert.True(game.Shows("_pushToogle", "[off]"));
                Assert.Empty(game.Requests("RegisterPushUser"));

                game.Run("click _pushToogle");
                game.Run("call SettingsUI OnPushToogle");
                // Switching back on registers a push player id beginning with "push-".
                Assert.Contains("\"pushPlayerId\":\"push-", game.Requests("RegisterPushUser").Single());
            }
        }
    }
}
