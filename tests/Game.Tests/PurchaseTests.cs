/*
 * Tests of buying coins and claiming bonus rewards. Each session edits the server's JSON, opens
 * the cashier or a theme, and checks prices, popups, the balance and the purchase, offer and bonus
 * requests sent. StandInStore.PayNext is set before each buy that should be paid, and
 * Chartboost.StandInHasVideo before each step that needs a rewarded video. Without these the tests
 * expect unpaid buys to be cancelled and the ad paths to fall back. Several tests give
 * GetPlayerBalance a different balance and count its requests to see whether, and how often, a
 * purchase completed.
 */
using System.IO;
using System.Linq;
using Assets.Scripts.UI;
using ChartboostSDK;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The cashier, purchases, the hourly bonus, rewarded videos, offers and rate-us. The default
    /// server data has the offer o1 (NoCoins every 2nd time on the slots, CloseCashier every time).
    /// </summary>
    public class PurchaseTests
    {
        private const string Thanks = "Thank you for your purchase!";

        private static bool SpinnerShown()
        {
            // Reports whether the BuyCoinsPopup's _spinnerObject child is active; the tests
            // require it to be off once each buy ends, whether paid or not.
            return GameSession.Find<BuyCoinsPopup>().transform.Find("_spinnerObject").gameObject.activeSelf;
        }

        private static void OpenCashier(GameSession game)
        {
            // Waits for startup first, then gives the cashier one second to fill.
            game.Run("wait 5");
            game.Run("call PopupManager ShowBuyCoinsPopup");
            game.Run("wait 1");
        }

        [Fact]
        public void TheCashierListsEachPackWithItsCoinsAndStorePriceOrTheErrorWithoutAStore()
        {
            using (var game = new GameSession())
            {
                OpenCashier(game);

                Assert.True(game.Shows("_productsHolder/c1/_priceTxt", "$0.99"));
                Assert.True(game.Shows("_productsHolder/c1/_coinsCountTxt", "\"60\""));
                Assert.True(game.Shows("_productsHolder/c3/_priceTxt", "$9.99"));
                // The default data has three packs.
                Assert.Equal(3, game.Screen().Count(l => l.Contains("/_coinsCountTxt")));
                Assert.False(SpinnerShown());
            }
            // An empty skus list leaves no store products, so the error shows and no GetCashier
            // request is made.
            using (var game = new GameSession(g => g.EditContent("GetAppStartupData", c => c["skus"] = new Newtonsoft.Json.Linq.JArray())))
            {
                OpenCashier(game);

                Assert.True(game.Shows("_errorPopup/_valueTxt", "The store is not available"));
                Assert.Empty(game.Requests("GetCashier"));
            }
        }

        [Fact]
        public void ABuyCancelsWhenUnpaidAbortsAnUnknownPackAndCreditsOnlyAVerifiedPayment()
        {
            using (var game = new GameSession(g =>
            {
                // Renaming c3 to c9 gives the cashier a pack the store does not know, which shows
                // as NoIAP. The balance answer of 310000 appears on screen only after a verified
                // buy.
                g.EditData("GetCashier.json", s => s.Replace("\"id\": \"c3\"", "\"id\": \"c9\""));
                g.EditData("GetPlayerBalance.json", s => s.Replace("250000", "310000"));
            }))
            {
                OpenCashier(game);
                Assert.True(game.Shows("c9/_priceTxt", "NoIAP"));
                // Without PayNext the c1 buy is unpaid and is cancelled under purchase id p1; the
                // c9 buy is aborted as ProductUnavailable.
                game.Run("click c1/_buyBtn");
                game.Run("click c9/_buyBtn");

                Assert.Contains("\"skuId\":\"c1\",\"skuIndex\":0", game.Requests("IAPStartPurchase")[0]);
                Assert.Contains("\"purchaseId\":\"p1\"", game.Requests("IAPCancelPurchase").Single());
                Assert.Contains("\"abortReason\":\"ProductUnavailable\"", game.Requests("IAPAbortPurchase").Single());
                Assert.False(SpinnerShown());
                Assert.True(game.Shows("PlayerInfo/Balance", "250,000"));

                // A paid buy whose verification returns Fail requests no balance and shows no
                // thanks.
                game.EditData("IAPVerifyPurchase.json", s => s.Replace("\"OK\"", "\"Fail\""));
                StandInStore.PayNext = true;
                game.Run("click c1/_buyBtn");
                Assert.Contains("\"token\":\"stand-in-token-", game.Requests("IAPVerifyPurchase").Single());
                Assert.Empty(game.Requests("GetPlayerBalance"));
                Assert.False(game.Shows("_purchaseComplete/_valueTxt", Thanks));

                // With verification back to OK, the paid buy completes and the new balance of
                // 310,000 appears.
                game.EditData("IAPVerifyPurchase.json", s => s.Replace("\"Fail\"", "\"OK\""));
                StandInStore.PayNext = true;
                game.Run("click c1/_buyBtn");
                game.Run("wait 1");
                Assert.True(game.Shows("_purchaseComplete/_valueTxt", Thanks));
                Assert.True(game.Shows("PlayerInfo/Balance", "310,000"));
                Assert.False(SpinnerShown());
            }
        }

        [Fact]
        public void AtStartAStartedPurchaseIsVerifiedWithItsSavedReceiptOrAbortedAndAVerifiedOneCompletes()
        {
            var prefs = Directory.CreateTempSubdirectory("prefs").FullName;
            // Places a saved receipt, token7 for p7, in the prefs file before startup.
            File.WriteAllText(Path.Combine(prefs, "PlayerPrefs.json"), "{\"ReceptId_p7\": \"token7\"}");
            // Each string closes the skuId value early and adds a PurchaseState field, so p7
            // becomes {"offerName": null, "skuId": "p7", "PurchaseState": "started", "skuIndex":
            // "0"}.
            using (var game = new GameSession(g => g.EditData("GetAppStartupData.json", s => s.Replace("\"incompletePurchases\": []",
                "\"incompletePurchases\": [" + string.Join(",", new[] { "p7\", \"PurchaseState\": \"started", "p8\", \"PurchaseState\": \"started", "p9\", \"PurchaseState\": \"verified" }
                    .Select(p => "{\"offerName\": null, \"skuId\": \"" + p + "\", \"skuIndex\": \"0\"}")) + "]")), persistentDir: prefs))
            {
                game.Run("wait 5");

                // p7, started and with a receipt, is verified with its token. p8, started with no
                // receipt, is aborted. p9, already verified, completes and shows the thanks.
                Assert.Contains("\"purchaseId\":\"p7\",\"payload\":{\"type\":\"google\",\"token\":\"token7\"", game.Requests("IAPVerifyPurchase").Single());
                Assert.Contains("\"purchaseId\":\"p8\"", game.Requests("IAPAbortPurchase").Single());
                Assert.True(game.Shows("_purchaseComplete/_valueTxt", Thanks));
                Assert.Equal(2, game.Requests("GetPlayerBalance").Length);
            }
        }

        [Fact]
        public void TheHourlyBonusFromTheCashierCountsItsCoinsRestartsTheCountdownAndTriggersItsOffer()
        {
            using (var game = new GameSession(g =>
            {
                // The balance answer is 5 coins above the default, and the o1 trigger moves from
                // closing the cashier to receiving the periodic bonus.
                g.EditData("GetPlayerBalance.json", s => s.Replace("250000", "250005"));
                g.EditData("GetAppStartupData.json", s => s.Replace("\"CloseCashier\"", "\"AfterPeriodicBonusRecieved\""));
            }))
            {
                OpenCashier(game);
                game.Run("call BuyCoinsPopup GetBonus");
                game.Run("wait 2");

                Assert.Contains("\"bonusName\":\"hourly\",\"adsShown\":false", game.Requests("GetPeriodicBonusReward").Single());
                Assert.True(game.Shows("PlayerInfo/Balance", "250,005"));
                // The countdown is expected to restart near one hour, at 59:5x, and o1 to show
                // because of its new trigger.
                Assert.True(game.Shows("HourlyBonus/Timer", "Get 15 coins\\nin 59:5"));
                Assert.True(game.Shows("o1(Clone)/Title", "Special offer!"));

                // A null reward makes the next claim fail: the error is logged and no second
                // balance request follows.
                game.EditData("GetPeriodicBonusReward.json", s => "{\"status\": {\"error\": 0, \"message\": \"\"}, \"content\": {\"reward\": null}}");
                game.Run("call BuyCoinsPopup GetBonus");
                Assert.Contains("[Error] PeriodicBonusRewardRespone success is false!", game.Log);
                Assert.Single(game.Requests("GetPlayerBalance"));
            }
        }

        [Fact]
        public void ARewardedVideoMultipliesTheBonusThenCoolsDownAndWithoutOneTheBonusIsPlain()
        {
            System.Action<GameSession> data = g =>
            {
                // Every key ending in Ads that is set to false becomes true, and the ad delay
                // drops to 10 seconds. A timeout of 0 makes the bonus available at once.
                g.EditData("GetAppStartupData.json", s => s.Replace("Ads\": false", "Ads\": true").Replace("\"showAdDelay\": 300", "\"showAdDelay\": 10"));
                g.EditData("GetPeriodicBonusTimings.json", s => s.Replace("\"timeout\": 120", "\"timeout\": 0"));
            };
            Chartboost.StandInHasVideo = true;
            using (var game = new GameSession(data))
            {
                OpenCashier(game);
                var adsButton = GameSession.Find<BuyCoinsPopup>().transform.Find("_watchAdsBtn").gameObject;
                Assert.True(adsButton.activeSelf);
                Assert.True(game.Shows("BuyCoinsPopup/_watchAdsBtnAndMult", "IsActive=True"));
                // The multiplied claim reports adsShown true and hides the ad button.
                game.Run("call BuyCoinsPopup GetBonusAndMult");

                Assert.Contains("\"adsShown\":true", game.Requests("GetPeriodicBonusReward").Single());
                Assert.False(adsButton.activeSelf);
                // A video is offered again, yet the button stays hidden at 6 seconds and comes
                // back by 11 seconds, after the 10-second delay.
                Chartboost.StandInHasVideo = true;
                game.Run("wait 6");
                Assert.False(adsButton.activeSelf);
                game.Run("wait 5");
                Assert.True(adsButton.activeSelf);
            }
            Chartboost.StandInHasVideo = true;
            using (var game = new GameSession(data))
            {
                OpenCashier(game);
                // The video is withdrawn after the cashier opens, so the claim reports adsShown
                // false and the ad button stays hidden.
                Chartboost.StandInHasVideo = false;
                game.Run("call BuyCoinsPopup GetBonusAndMult");

                Assert.Contains("\"adsShown\":false", game.Requests("GetPeriodicBonusReward").Single());
                game.Run("wait 5");
                Assert.False(GameSession.Find<BuyCoinsPopup>().transform.Find("_watchAdsBtn").gameObject.activeSelf);
            }
            // A video cached before the startup data brings the ads settings waits for them, and
            // the cashier opens without them, its ad button hidden, and closes.
            var prefs = Directory.CreateTempSubdirectory("prefs").FullName;
            // LastRewardedVideoIn is set to the current DateTime.Now ticks, so a video counts as
            // seen just now. With ads set to null in the startup data, the test expects no
            // exception and the controller to be unavailable.
            File.WriteAllText(Path.Combine(prefs, "PlayerPrefs.json"), "{\"LastRewardedVideoIn\": \"" + System.DateTime.Now.Ticks + "\"}");
            Chartboost.StandInHasVideo = true;
            using (var game = new GameSession(g => g.EditContent("GetAppStartupData", c => c["ads"] = null), persistentDir: prefs))
            {
                game.Run("wait 7");
                Assert.DoesNotContain(game.Log, l => l.StartsWith("[Exception]"));
                Assert.False(GameSession.Find<Assets.Scripts.Components.RewardedVideoController>().IsAvaible);

                OpenCashier(game);
                Assert.True(GameSession.Find<BuyCoinsPopup>().Opened);
                Assert.True(game.Shows("_productsHolder/c1/_priceTxt", "$0.99"));
                Assert.False(GameSession.Find<BuyCoinsPopup>().transform.Find("_watchAdsBtn").gameObject.activeSelf);
                game.Run("call PopupManager CloseBuyCoins");
                Assert.False(game.Shows("PopupManager/BuyCoinsPopup", "[popup]"));
            }
        }

        [Fact]
        public void TheLevelUpWatchAdClaimsTheAdsPrizeAndClosesThePopup()
        {
            Chartboost.StandInHasVideo = true;
            using (var game = new GameSession(g =>
            {
                // Spin result 4 brings a level up, and enableLevelAds turns on the popup's
                // watch-ad button.
                g.UseSpins(4);
                g.EditData("GetAppStartupData.json", s => s.Replace("\"enableLevelAds\": false", "\"enableLevelAds\": true"));
            }))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                Assert.True(game.Shows("LevelUpPopupNewTheme/WatchAdsBtn", "IsActive=True"));
                game.Run("call SlotsUI ShowAds");
                game.Run("wait 1");

                // The level ads prize lvl2ads is the last claim made, and the popup closes at
                // level 2.
                Assert.Contains("\"prizecoinsId\":\"lvl2ads\"", game.Requests("CollectPrizeCoinsById").Last());
                Assert.DoesNotContain(game.Screen(), l => l.Contains("LevelUpPopup"));
                Assert.True(game.Shows("PlayerInfo/_levelText", "\"2\""));
            }
            // Without a video the popup is closed; a later video from the cashier claims only its own bonus.
            using (var game = new GameSession(g =>
            {
                g.UseSpins(4);
                g.EditData("GetAppStartupData.json", s => s.Replace("Ads\": false", "Ads\": true"));
                g.EditData("GetPeriodicBonusTimings.json", s => s.Replace("\"timeout\": 120", "\"timeout\": 0"));
            }))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                game.Run("call SlotsUI ShowAds");
                game.Run("call LevelUpPopupNewTheme Close");
                game.Run("wait 2");
                // Claims are counted before the cashier video, and the video bonus must not add
                // any.
                var claims = game.Requests("CollectPrizeCoinsById").Length;
                Chartboost.StandInHasVideo = true;
                OpenCashier(game);
                game.Run("call BuyCoinsPopup GetBonusAndMult");

                Assert.Contains("\"adsShown\":true", game.Requests("GetPeriodicBonusReward").Single());
                Assert.Equal(claims, game.Requests("CollectPrizeCoinsById").Length);
            }
        }

        [Fact]
        public void AnOfferLoadsPastOneWithoutAPackShowsItsTextsCountdownAndPricedSlotAndCanBeTurnedOff()
        {
            using (var game = new GameSession(g => g.EditData("GetAppStartupData.json", s =>
            {
                var startup = JObject.Parse(s);
                var offers = (JArray)startup["content"]["offers"];
                // Sets o1's second trigger to every -1. Adds o2, a copy with every 2; o0, with no
                // pack URL, placed first; and t1 and t2, which trigger on opening theme g1.
                offers[0]["origin"]["triggers"][1]["every"] = -1;
                var o2 = offers[0].DeepClone();
                o2["offerName"] = "o2";
                o2["origin"]["triggers"][1]["every"] = 2;
                var o0 = offers[0].DeepClone();
                o0["offerName"] = "o0";
                o0["origin"]["ui"]["packUrl"] = "";
                var t1 = offers[0].DeepClone();
                t1["offerName"] = "t1";
                t1["origin"]["triggers"] = JArray.Parse("[{\"event\": \"OnThemeOpen\", \"every\": -1}]");
                t1["origin"]["locations"] = new JArray("g1");
                var t2 = t1.DeepClone();
                t2["offerName"] = "t2";
                offers.Add(o2);
                offers.Add(t1);
                offers.Add(t2);
                offers.Insert(0, o0);
                return startup.ToString();
            })))
            {
                OpenCashier(game);
                // o0 fails to load because its pack url is empty, and loading moves on to the next
                // offer.
                Assert.Contains("[Error] o0 Offer not have pack url!", game.Log);
                game.Run("call PopupManager CloseBuyCoins");
                game.Run("wait 2");

                // Closing the cashier shows o1 with one use left, a slot priced at $4.99 for 300
                // coins, and a two-hour countdown.
                Assert.Contains("\"offerName\":\"o1\"", game.Requests("ShowOffer").Single());
                Assert.True(game.Shows("o1(Clone)/Title", "Special offer!"));
                Assert.True(game.Shows("o1(Clone)/Uses", "1 left"));
                Assert.True(game.Shows("o1(Clone)/Slot1/Price", "Only $4.99"));
                Assert.True(game.Shows("o1(Clone)/Slot1/Coins", "300"));
                Assert.True(game.RunUntil(() => game.Shows("o1(Clone)/Timer", "Ends in 01:59:58")));
                // ShowOfferAgain false turns o1 off, stored as o1_isEnabled 0. The unpaid slot buy
                // starts with c2 under offer o1, is cancelled, and closes the offer.
                game.Run("call o1(Clone) ShowOfferAgain false");
                game.Run("call o1(Clone)/Slot1 Buy");
                Assert.Contains("\"skuId\":\"c2\",\"skuIndex\":0,\"offerName\":\"o1\"", game.Requests("IAPStartPurchase").Single());
                Assert.Single(game.Requests("IAPCancelPurchase"));
                Assert.DoesNotContain(game.Screen(), l => l.Contains("o1(Clone)"));

                // The next cashier close skips o1 and shows o2, the second ShowOffer request.
                game.Run("call PopupManager ShowBuyCoinsPopup");
                game.Run("call PopupManager CloseBuyCoins");
                Assert.Equal(0, PlayerPrefs.GetInt("o1_isEnabled", 1));
                Assert.Contains("\"offerName\":\"o2\"", game.Requests("ShowOffer").Last());
                Assert.Equal(2, game.Requests("ShowOffer").Length);

                // A turned-off theme offer leaves the theme's next one.
                PlayerPrefs.SetInt("t1_isEnabled", 0);
                // t1_isEnabled was set to 0 directly in PlayerPrefs before g1 opens, so t2 is
                // shown instead.
                game.OpenTheme("g1");
                Assert.Contains("\"offerName\":\"t2\"", game.Requests("ShowOffer").Last());
                Assert.Equal(3, game.Requests("ShowOffer").Length);
            }
        }

        [Fact]
        public void OutOfCoinsOnTheSlotsShowsTheOfferInsteadOfTheCashierAndEachPaidOfferBuyCompletesOnce()
        {
            using (var game = new GameSession(g =>
            {
                g.UseSpins(0);
                // A balance of 20 is too low to spin, and every 1 makes the offer fire each time.
                // The balance answer of 5 appears on screen after a paid buy.
                g.EditData("GetAppStartupData.json", s => s.Replace("\"balance\": 250000", "\"balance\": 20").Replace("\"every\": 2", "\"every\": 1"));
                g.EditData("GetPlayerBalance.json", s => s.Replace("250000", "5"));
            }))
            {
                game.OpenTheme("g1");
                for (int i = 1; i <= 2; i++)
                {
                    // Each held spin runs out of coins and shows o1 instead of the cashier, and
                    // each paid offer buy adds exactly one balance request.
                    game.Run("hold _SpinBtn");
                    game.Run("wait 6");
                    Assert.Equal(i, game.Requests("ShowOffer").Length);
                    Assert.False(game.Shows("PopupManager/BuyCoinsPopup", "[popup]"));
                    StandInStore.PayNext = true;
                    game.Run("call o1(Clone)/Slot1 Buy");
                    game.Run("wait 2");
                    Assert.Equal(i, game.Requests("GetPlayerBalance").Length);
                }
                Assert.True(game.Shows("_purchaseComplete/_valueTxt", Thanks));
                Assert.True(game.Shows("PlayerInfo/Balance", "\"5\""));
            }
        }

        [Fact]
        public void APaidBuyCompletesOnceWhetherTheCashierOrAnUnpaidOfferBuyCameBefore()
        {
            using (var game = new GameSession())
            {
                OpenCashier(game);
                game.Run("call PopupManager CloseBuyCoins");
                game.Run("wait 2");
                StandInStore.PayNext = true;
                // First, the paid offer buy completes once.
                game.Run("call o1(Clone)/Slot1 Buy");
                game.Run("wait 2");
                Assert.Single(game.Requests("GetPlayerBalance"));

                game.Run("call PopupManager ShowBuyCoinsPopup");
                game.Run("call PopupManager CloseBuyCoins");
                game.Run("wait 2");
                // Then an unpaid offer buy comes before a paid cashier buy; the paid one completes
                // once more, for two balance requests in all.
                game.Run("call o1(Clone)/Slot1 Buy");
                game.Run("call PopupManager ShowBuyCoinsPopup");
                StandInStore.PayNext = true;
                game.Run("click c1/_buyBtn");
                game.Run("wait 1");
                Assert.Equal(2, game.Requests("GetPlayerBalance").Length);
            }
        }

        [Fact]
        public void TheDailyBonusOfferShowsTheDayTrackAndClaimsTodaysReward()
        {
            // A daily offer with no skus, tied to a periodic bonus named daily and triggered after
            // a periodic bonus. The trailing comma and space let it be inserted ahead of the
            // existing offers.
            const string daily = "{\"offerName\": \"daily\", \"origin\": {\"enabled\": true, \"triggers\": [{\"event\": \"AfterPeriodicBonusRecieved\", \"every\": 1}], " +
                "\"locations\": [\"Cashier\"], \"ui\": {\"packUrl\": \"daily\", \"version\": 1, \"texts\": [{\"elementId\": \"Title\", \"text\": \"Daily bonus\"}]}, " +
                "\"skus\": null, \"periodicBonusName\": \"daily\"}, \"timeToLive\": 86400000, \"remainUsageCount\": 1}, ";
            using (var game = new GameSession(g =>
            {
                g.EditData("GetAppStartupData.json", s => s.Replace("\"offers\": [", "\"offers\": [" + daily));
                g.EditData("ShowOffer.json", s => s.Replace("\"o1\"", "\"daily\""));
                g.EditData("GetPlayerBalance.json", s => s.Replace("250000", "250100"));
                // Inserts a daily timing at the front of the timings list, with 5 coin steps,
                // currentIndex 2 and nextIndex 3.
                g.EditData("GetPeriodicBonusTimings.json", s => s.Replace("\"timings\": [", "\"timings\": [{\"bonusName\": \"daily\", \"timeout\": 0, \"giveOutRule\": \"daily\", " +
                    "\"period\": 86400, \"reward\": {\"currentIndex\": 2, \"nextIndex\": 3, \"sequence\": [" + string.Join(", ", Enumerable.Repeat("{\"type\": \"coins\", \"count\": 0, \"defBetMult\": 100, \"adsMultiplier\": 0}", 5)) + "]}}, "));
            }))
            {
                OpenCashier(game);
                game.Run("call BuyCoinsPopup GetBonus");
                game.Run("wait 3");

                Assert.True(game.Shows("daily(Clone)/Title", "Daily bonus"));
                // Each day's value is cut from its screen line after the = sign, with the closing
                // brace trimmed; with currentIndex 2, days 1 to 5 are expected to read -1, -1, 1,
                // 2, 2.
                Assert.Equal(new[] { "-1", "-1", "1", "2", "2" }, Enumerable.Range(1, 5).Select(d => game.Screen().Single(l => l.Contains("daily(Clone)/Day" + d + ":")).Split('=')[1].TrimEnd('}')));
                // The second reward request, after the hourly one made by GetBonus, claims the
                // daily bonus.
                Assert.Contains("\"bonusName\":\"daily\"", game.Requests("GetPeriodicBonusReward")[1]);
                Assert.True(game.Shows("PlayerInfo/Balance", "250,100"));
            }
        }

        [Fact]
        public void AnExtraWinAsksForARatingUntilRatedOrRemindedAndTheSettingsRateButtonRates()
        {
            var prefs = Directory.CreateTempSubdirectory("prefs").FullName;
            System.Action<GameSession> data = g =>
            {
                g.UseSpins(2);
                // Lowering extraWinValue from 25 to 15 makes the 180 win from spin result 2 show
                // the extra win popup.
                g.EditData("GetAppStartupData.json", s => s.Replace("\"extraWinValue\": 25", "\"extraWinValue\": 15"));
            };
            using (var game = new GameSession(data, persistentDir: prefs))
            {
                game.OpenTheme("g1");
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                Assert.True(game.Shows("_extraWinPopup/_valueTxt", "180"));
                game.Run("call _extraWinPopup Close");
                game.Run("wait 2");
                Assert.True(game.Shows("PopupManager/_rateUsPopup", "[popup]"));
                // RemindLater stores a RemindedCount of 1, after which the next extra win does not
                // ask again.
                game.Run("call RateUs RemindLater");
                game.Run("call PopupManager CloseOpenedPopup");

                Assert.Equal(1, PlayerPrefs.GetInt("RemindedCount"));
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                game.Run("call _extraWinPopup Close");
                game.Run("wait 2");
                Assert.DoesNotContain(game.Screen(), l => l.Contains("_rateUsPopup"));
            }
            // Emptying the prefs file makes the second session start without the remind count.
            File.WriteAllText(Path.Combine(prefs, "PlayerPrefs.json"), "{}");
            using (var game = new GameSession(data, persistentDir: prefs))
            {
                game.OpenTheme("g1");
                game.Run("call SettingsUI RateUs");
                // Rating from settings stores a RatedVersionKey of 1, and the next extra win then
                // does not ask.
                Assert.Equal(1, PlayerPrefs.GetInt("RatedVersionKey"));
                game.Run("click _SpinBtn");
                game.Run("wait 4");
                game.Run("call _extraWinPopup Close");
                game.Run("wait 2");
                Assert.DoesNotContain(game.Screen(), l => l.Contains("_rateUsPopup"));
            }
        }
    }
}
