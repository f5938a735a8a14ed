// Stands in for the game's scene files: scene 0 (the loader) and scene 1 (the main scene) are
// built in code. Only the root objects with the game's components, the names and lists the code
// reads are set here; every other reference is a blank placeholder made by the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.BigAnimation;
using Assets.Scripts.Components.IAP;
using Assets.Scripts.Components.MiniGames;
using Assets.Scripts.Components.WinCombo;
using Assets.Scripts.Network;
using Assets.Scripts.Offers;
using Assets.Scripts.UI;
using Assets.Scripts.UI.FacebookUI;
using Assets.Scripts.UI.Popup;
using Assets.Scripts.UI.SlotsUI;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Player
{
    public static class Scenes
    {
        /// <summary>Registers both scenes and loads scene 0.</summary>
        public static void Start()
        {
            Register();
            EngineRuntime.RunOnMainThread(() => EngineRuntime.LoadScene(0));
        }

        public static void Register()
        {
            var store = Path.Combine(AppContext.BaseDirectory, "store.json");
            // Unity IAP has no StandInStore. Here its price table is read from store.json beside
            // the program when that file exists; without the file, the stub keeps whatever default
            // it already had.
            if (File.Exists(store)) StandInStore.Prices = JsonConvert.DeserializeObject<Dictionary<string, decimal>>(File.ReadAllText(store));
            EngineRuntime.RegisterScene(0, () => Root<MainSceneLoader>("MainSceneLoader"));
            EngineRuntime.RegisterScene(1, BuildMain);
        }

        private static void BuildMain()
        {
            Root<WebRequestManager>("WebRequestManager");
            Root<CheckInternetConnection>("CheckInternetConnection");
            var screens = Root<ScreensManager>("ScreensManager");
            var switcher = Root<ScreenObjectsSwitcher>("ScreenObjectsSwitcher");
            Root<AssetBundleDownloader>("AssetBundleDownloader");
            Root<SoundsForUI>("SoundsForUI");
            Root<ClicksDetector>("ClicksDetector");
            Root<BigAnimationsController>("BigAnimationsController");
            Root<WinComboSounds>("WinComboSounds");
            Root<WinCombos>("WinCombos");
            var spinner = Root<BaseBarSpinner>("BaseBarSpinner");
            Root<ReelSounds>("ReelSounds");
            Root<AutoSpinsRunner>("AutoSpinsRunner");
            Root<FreeSpinsRunner>("FreeSpinsRunner");
            Root<FreeSpinsController>("FreeSpinsController");
            Root<UnityIAPs>("UnityIAPs");
            Root<PurchaseController>("PurchaseController");
            Root<FBHelper>("FBHelper");
            Root<FBServerController>("FBServerController");
            Root<FirebaseInvites>("FirebaseInvites");
            Root<OneSignalInit>("OneSignalInit");
            Root<RateUs>("RateUs");
            Root<RewardedVideoController>("RewardedVideoController");
            Root<OffersShower>("OffersShower");
            var popups = Root<PopupManager>("PopupManager");
            Popup<AnimationPopup>(popups, "_startFreeSpinsPopup", "FreeSpinsPopup");
            Popup<AnimationPopup>(popups, "_startBonusGamePopup", "BonusGamePopup");
            foreach (var levelUp in new[] { Popup<LevelUpPopup>(popups, "_levelUpPopup", "LevelUpPopup"),
                Popup<LevelUpPopup>(popups, "_levelUpPopupAndNewTheme", "LevelUpPopupNewTheme") })
            {
                var watchAds = Child<Animator>(levelUp, "WatchAdsBtn");
                watchAds.gameObject.AddComponent<Button>();
                Set(levelUp, "_watchAdsBtn", watchAds);
            }
            // The cashier's pack slot, a template it copies per pack, is saved inactive.
            var cashier = Popup<BuyCoinsPopup>(popups, "_buyCoinsPopup", "BuyCoinsPopup");
            var iapSlot = Child<IapSlot>(cashier, "IapSlot");
            iapSlot.gameObject.SetActive(false);
            Set(cashier, "_iapSlot", iapSlot);
            Popup<AnimationPopup>(popups, "_spinOMeterNextDay", "FreeSpinsBonusPopup");
            Popup<AnimationPopup>(popups, "_spinOMeterUnlocked", "FreeSpinsCollectOpenPopup");
            Root<MiniGameRunner>("MiniGameRunner");
            Root<SpinOMeterUI>("SpinOMeterUI");
            Root<SettingsUI>("SettingsUI");

            var player = Root<PlayerInfoUi>("PlayerInfo");
            Set(player, "_balanceTexts", new[] { Child<TextMeshProUGUI>(player, "Balance") });
            var bonus = Root<HourlyBonusUi>("HourlyBonus");
            Set(bonus, "_timerTexts", new[] { Child<TextMeshProUGUI>(bonus, "Timer") });

            var loading = Child<Transform>(screens, "LoadingScreen");
            Set(screens, "_loadingScreen", loading.gameObject);
            var lobby = Root<LobbyEmu>("Lobby");
            Set(lobby, "_loadingProgress", Child<Image>(loading, "LoadingProgress"));
            var themes = Root<ThemesFiller>("Themes");
            Set(themes, "_themeIconPrefab", ThemeIconPrefab());
            var facebook = Root<FacebookStatusUI>("Facebook");
            var loginCoins = Child<Transform>(facebook, "CoinsForLogin");
            Set(facebook, "_coinsForLogin", loginCoins.gameObject);
            Child<TextMeshProUGUI>(loginCoins, "Text");
            // The gift count sits in the badge the code hides; each list block carries the list it
            // fills; the leaderboard list sits in the popup its close deactivates.
            Set(facebook, "_giftsCountText", Child<TextMeshProUGUI>(Child<Transform>(facebook, "GiftsBadge"), "Count"));
            var friendsBlock = Child<Animator>(facebook, "FriendsBlock");
            Set(facebook, "_friendsBlockAnimator", friendsBlock);
            Set(friendsBlock.gameObject.AddComponent<FriendsUI>(), "_friendSlot", Template<FriendUI>("FriendSlot"));
            var giftsBlock = Child<Animator>(facebook, "GiftsBlock");
            Set(facebook, "_giftsBlockAnimator", giftsBlock);
            Set(giftsBlock.gameObject.AddComponent<GiftsUI>(), "_giftSlot", Template<GiftUI>("GiftSlot"));
            var leaderboard = Child<LeaderboardUI>(Popup<AnimationPopup>(popups, "_leaderboardPopup", "LeaderboardPopup"), "Leaderboard");
            Set(leaderboard, "_userSlot", Template<LeaderboardUserUI>("LeaderboardRow"));
            Set(facebook, "_leaderboard", leaderboard);

            var field = Root<Transform>("SlotField");
            Set(spinner, "_field", field);
            Set(spinner, "_barPrefab", BarPrefab());
            var slots = new List<Component>
            {
                Root<SlotsUI>("SlotsUI"), Root<BetsBlock>("BetsBlock"), Root<SpinsBlock>("SpinsBlock"), Root<WinsBlock>("WinsBlock"),
                Paytable(), CollectBonusThemeUI(), AutoTestSpinner(),
                Root<WinController>("WinController"), field
            };
            var miniGames = new List<Component>
            {
                Root<ChooseOne>("ChooseOne"), Root<Match3>("Match3"), Root<UntilItStop>("UntilItStop"),
                Root<TwoMultipliers>("TwoMultiplier"), Root<CollectBonus>("CollectBonus")
            };
            miniGames.Add(MiniGameScreen(miniGames.Cast<BaseMiniGame>()));
            foreach (var c in slots.Concat(miniGames)) c.gameObject.SetActive(false);
            var lobbyObjects = new List<GameObject> { themes.gameObject };
            Set(switcher, "_lobbyObjects", lobbyObjects);
            Set(switcher, "_slotsObjects", slots.Select(c => c.gameObject).ToList());
            Set(switcher, "_miniGameObjects", miniGames.Select(c => c.gameObject).ToList());

            EngineRuntime.FillPlaceholders();
            lobbyObjects.Add(Panel(lobby));
            lobbyObjects.Add(Panel(facebook));
            // The scene's popups are saved closed, each with the Animator that opens and closes it,
            // and may show on any screen.
            foreach (var go in EngineRuntime.SceneObjects())
            {
                var popup = go.GetComponent<AnimationPopup>();
                if (popup == null) continue;
                if (go.GetComponent<Animator>() == null) go.AddComponent<Animator>();
                popup.Screen = ScreensManager.Screen.Both;
                go.SetActive(false);
            }
        }

        /// <summary>
        /// A script that the code finds, or that stays subscribed, on every screen keeps its object
        /// active; what it shows moves under a panel, which only the lobby shows.
        /// </summary>
        private static GameObject Panel(Component owner)
        {
            var panel = new GameObject("Panel");
            foreach (var child in Enumerable.Range(0, owner.transform.childCount).Select(owner.transform.GetChild).ToList())
                child.SetParent(panel.transform, false);
            panel.transform.SetParent(owner.transform, false);
            return panel;
        }

        /// <summary>
        /// The pay table: symbol row templates with their payout columns, the lines page with its
        /// grid, and each first-page description icon inside its own block.
        /// </summary>
        private static Paytable Paytable()
        {
            var paytable = Root<Paytable>("Paytable");
            foreach (var template in new[] { "_symbol", "_spineSymbol" })
            {
                var symbol = Child<PayTableSymbol>(paytable, template);
                var payout = Child<Transform>(symbol, "PayoutLine");
                Child<TextMeshProUGUI>(payout, "Count");
                Child<TextMeshProUGUI>(payout, "Win");
                Set(symbol, "_payoutLine", payout.gameObject);
                symbol.gameObject.SetActive(false);
                Set(paytable, template, symbol.gameObject);
            }
            var symbolsPage = Child<Transform>(paytable, "SymbolsPage");
            Set(paytable, "_symbolsPage", symbolsPage);
            var mask = Child<Transform>(paytable, "Mask");
            Set(paytable, "_maskRectTransform", mask);
            var lines = Child<Transform>(mask, "LinesPage");
            Child<Transform>(lines, "LinesGrid");
            Set(paytable, "_linesPage", lines.gameObject);
            for (int i = 1; i <= 3; i++)
                Set(paytable, "_page1Symbol" + i + "Icon", Child<Image>(Child<Transform>(paytable, "Page1Symbol" + i), "Icon"));
            return paytable;
        }

        /// <summary>A reel symbol whose win animation lasts a second on the 5x3 field.</summary>
        private static BaseBar BarPrefab()
        {
            var bar = EngineRuntime.NewPrefab("Bar").AddComponent<BaseBar>();
            var animator = EngineRuntime.NewPrefab("BarAnimator").AddComponent<Animator>();
            animator.transform.SetParent(bar.transform, false);
            // In Unity a freshly added Animator has no controller, and both animationClips and
            // AnimationClip.length are read-only. This stub gives the Animator a controller whose
            // clip list, and each clip's length, can be set here.
            animator.runtimeAnimatorController.animationClips = new[] { new AnimationClip { name = "bar_win_on_5x3", length = 1f } };
            Set(bar, "_barAnimator", animator);
            return bar;
        }

        /// <summary>
        /// What every mini game shares, outside the game objects (which destroy their children
        /// when disabled): the win popup, the field and bottom panel holders, the sounds.
        /// </summary>
        private static Transform MiniGameScreen(IEnumerable<BaseMiniGame> games)
        {
            var screen = Root<Transform>("MiniGameScreen");
            var winPopup = Child<AnimationPopup>(screen, "WinPopup");
            var fields = new Dictionary<string, object>
            {
                { "_winPopup", winPopup }, { "_winTypeText", Child<TextMeshProUGUI>(winPopup, "WinType") },
                { "_winCountText", Child<TextMeshProUGUI>(winPopup, "WinCount") }, { "_sounds", Child<MiniGameSounds>(screen, "Sounds") },
                { "_fieldRoot", Child<Transform>(screen, "FieldRoot") }, { "_bottomPanelHolder", Child<Transform>(screen, "BottomPanelHolder") }
            };
            foreach (var game in games)
                foreach (var field in fields) Set(game, field.Key, field.Value);
            return screen;
        }

        /// <summary>The collect meter, with its flying token prefab carrying a text.</summary>
        private static CollectBonusThemeUI CollectBonusThemeUI()
        {
            var collect = Root<CollectBonusThemeUI>("CollectBonusThemeUI");
            var crystal = EngineRuntime.NewPrefab("Crystal");
            var text = EngineRuntime.NewPrefab("Text");
            text.AddComponent<TextMeshProUGUI>();
            text.transform.SetParent(crystal.transform, false);
            Set(collect, "_crystallPrefab", crystal);
            Set(collect, "_increaseCoinsEffectTime", 1f);
            Set(collect, "_crystallFlyingDuration", 1f);
            return collect;
        }

        /// <summary>The auto test runs one short wave of spins.</summary>
        private static AutoTestSpinner AutoTestSpinner()
        {
            var tester = Root<AutoTestSpinner>("AutoTestSpinner");
            Set(tester, "_spinsWaves", new[] { new AutoTestSpinner.SpinsWaveData { SpinsCount = 4, MinClickTime = 0.3f, MaxClickTime = 0.6f } });
            return tester;
        }

        /// <summary>A lobby tile: an inactive frame with a Button around the ThemeIcon.</summary>
        private static GameObject ThemeIconPrefab()
        {
            var tile = EngineRuntime.NewPrefab("ThemeTile");
            tile.AddComponent<Button>();
            tile.SetActive(false);
            var icon = EngineRuntime.NewPrefab("Icon");
            icon.transform.SetParent(tile.transform, false);
            icon.AddComponent<ThemeIcon>();
            return tile;
        }

        /// <summary>A list row the code instantiates, with the component it reads.</summary>
        private static GameObject Template<T>(string name) where T : Component
        {
            return EngineRuntime.NewPrefab(name).AddComponent<T>().gameObject;
        }

        private static T Root<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        private static T Child<T>(Component parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        private static T Popup<T>(PopupManager popups, string field, string name) where T : AnimationPopup
        {
            var popup = Child<T>(popups, name);
            Set(popups, field, popup);
            return popup;
        }

        private static void Set(object target, string field, object value)
        {
            EngineRuntime.FindField(target.GetType(), field).SetValue(target, value);
        }
    }
}
