/*
 * Runs the lobby's startup sequence: it resolves a device-based user name, checks connectivity,
 * asks the server for config parameters and, depending on the minimal client version, switches to
 * a beta server, shows an update popup or loads the startup data. The startup response fills
 * SharedData with game configs, statuses, texts, free spins and ads settings, then fans out into
 * levels, bonus timings, theme icons, purchase recovery and offers. A coroutine waits until every
 * theme and minigame pack check has finished, levels are set and offers are downloaded, then hands
 * the game list to ThemesFiller. The loading bar moves through fixed bands from 0.5 up to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Assets.Scripts.Components;
using Assets.Scripts.Components.IAP;
using Assets.Scripts.Components.Skin;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network.Protocol.IAPs;
using Assets.Scripts.Offers;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LobbyEmu : MonoBehaviour
{
    [SerializeField] private PlayerInfoUi _balanceEndExpUi;
    [SerializeField] private HourlyBonusUi _bonusUi;
    [SerializeField] private Image _loadingProgress;
    private float _currentExp;
    /// <summary>
    /// Needed experience of the next level; stays -1 until LevelsInfoCallback sets it.
    /// </summary>
    private long _maxExp = -1;
    /// <summary>
    /// Set once the level config has been applied; WaitDataForIcons waits on it.
    /// </summary>
    private bool _levelsRecived;
    /// <summary>
    /// True once offer download progress reaches 1; gates the end of loading and is exposed through
    /// OffersDownloaded.
    /// </summary>
    private bool _offersRecieved;
    
    public bool OffersDownloaded { get { return _offersRecieved; } }

    [SerializeField] private TextMeshProUGUI _buildVersion;
    [SerializeField] private TextMeshProUGUI _userName;
    [SerializeField] private TextMeshProUGUI _fbUserId;

    private void Awake()
    {
        // Stored in PlayerPrefs as a string and defaults to enabled; Boolean.Parse throws if the
        // stored value is not a boolean literal.
        SharedData.MusicAndSoundEnable = Boolean.Parse(PlayerPrefs.GetString("MusicAndSoundEnable", "true"));
        // Subscribed in Awake, so a UnityIAPs object must already be in the scene; the handler
        // only logs the product id.
        FindObjectOfType<UnityIAPs>().ProductPurchaseSuccessful += OnProductPurchaseSuccessful;
    }

    public void Start()
    {
        Analytics.CustomEvent("Application.GameLoaded");
        GoogleAnalyticsV4.instance.StartSession();
        GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
            .SetEventCategory("Application")
            .SetEventAction("GameLoaded"));

        // The server URL can be overridden through PlayerPrefs; otherwise the built-in default is
        // used.
        var url = PlayerPrefs.GetString("ServerUrl", "https://api.example");

        WebRequestManager.Instance.UpdateServerAdress(url);

        // A stored name is reused; on a first run the name is the Base64 of the SHA-1 of the
        // device's unique identifier, so the 20-byte hash becomes a 28-character string ending in
        // "=".
        string userName = PlayerPrefs.GetString("LobbyUserName", string.Empty);
        // If it don't create UserName save new Name
        if (string.IsNullOrEmpty(userName))
        {
            using (SHA1Managed sha1 = new SHA1Managed())
            {
                var hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
                userName = Convert.ToBase64String(hash);                
            }
        }

        SharedData.UserName = userName;
        // A new session id is generated on every start.
        SharedData.SessionId = Guid.NewGuid().ToString();
        PlayerPrefs.SetString("LobbyUserName", userName);
        _userName.text = "ID: " + userName;
        _fbUserId.text = String.Empty;
        _buildVersion.text = "v" + SharedData.ClientVersion.ToString(3);

        //Check internet connection
        var conectionChecker = FindObjectOfType<CheckInternetConnection>();
        // Offline: loading stops here and the popup opened by Check offers the retry.
        if (!conectionChecker.Check("8.8.8.8"))
        {
            // Reports completion twice directly, the same count that the bonus-timing response and
            // WaitDataForIcons report on the connected path.
            FindObjectOfType<ScreensManager>().OnRequestComplete();
            FindObjectOfType<ScreensManager>().OnRequestComplete();
            return;
        }

        // Subscribed only after connectivity passes; OnDisable removes it if the controller still
        // exists.
        FindObjectOfType<FBServerController>().Connected += OnFBConnected;
        _loadingProgress.fillAmount = 0.5f;
        GetVersion();

        //Send tracking device info on the first start
        if (PlayerPrefs.GetInt("DeviceInfo", 0) == 0)
        {
            // Runs on first start only: the DeviceInfo flag saved below keeps this analytics event
            // from being sent again.
            var sendDeviceInfo = "Device.Info";

            Dictionary<string, object> deviceInfoParameters = new Dictionary<string, object>();
            deviceInfoParameters.Add("DeviceModel", SystemInfo.deviceModel);
            deviceInfoParameters.Add("DeviceRAM", SystemInfo.systemMemorySize);
            deviceInfoParameters.Add("GPUDeviceName", SystemInfo.graphicsDeviceName);
            deviceInfoParameters.Add("GPUDeviceVendor", SystemInfo.graphicsDeviceVendor);
            deviceInfoParameters.Add("GPUDeviceRAM", SystemInfo.graphicsMemorySize);
            deviceInfoParameters.Add("ScreenResolution", Screen.currentResolution.ToString());
            Analytics.CustomEvent(sendDeviceInfo, deviceInfoParameters);

            PlayerPrefs.SetInt("DeviceInfo", 1);
        }
    }

    private void OnDisable()
    {
        if (FindObjectOfType<FBServerController>() != null)
        {
            FindObjectOfType<FBServerController>().Connected -= OnFBConnected;
        }
    }

    private void OnFBConnected()
    {
        _fbUserId.text = "FB ID: " + SharedData.FBUserId;
    }

    /// <summary>
    /// Fetches custom game-config parameters; CustomParametersRespone uses them to pick the server
    /// and decide whether loading continues.
    /// </summary>
    private void GetVersion()
    {
        WebRequestManager.Instance.Send<CustomParametersResponse>(Commands.GetGameConfigCustomParameters, CustomParametersRespone);
    }

    /// <summary>
    /// A null result ends the startup chain without further requests. Otherwise tips are stored and
    /// the client version is compared with minimalClientVersion: newer goes to the beta server when
    /// enabled or loads player info, older reports completions and shows the update popup, equal
    /// loads player info. Example: client 1.5.0 against minimum 1.4.0 takes the newer branch.
    /// </summary>
    private void CustomParametersRespone(CustomParametersResponse data)
    {
        if (data.result == null)
            return;
        SharedData.Tips = data.result.tips;
        // new Version throws if the server string is not a valid version such as "1.4.0".
        var version = new Version(data.result.minimalClientVersion);
        if (SharedData.ClientVersion > version)
        {
            if (data.result.betaServer.enable)
                SwitchToBetaServer(data.result.betaServer.url);
            else
                GetPlayerInfo();
        }
        if (SharedData.ClientVersion < version)
        {
            // Three completions are reported here before the update popup is shown.
            FindObjectOfType<ScreensManager>().OnRequestComplete();
            FindObjectOfType<ScreensManager>().OnRequestComplete();
            FindObjectOfType<ScreensManager>().OnRequestComplete();
            PopupManager.Instance.ShowUpdateVersionPopup();
        }
        if (SharedData.ClientVersion == version)
            GetPlayerInfo();

    }

    /// <summary>
    /// An empty URL logs an exception and leaves loading stopped. Otherwise it repeats Start's
    /// user-name and session setup against the new server, shows SharedData.BuildVersion instead of
    /// the client version, and asks the new server for its own parameters, which then decide the
    /// next step.
    /// </summary>
    private void SwitchToBetaServer(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            Debug.LogException(new Exception("Beta server enabled, but not set URL!"));
            return;
        }

        WebRequestManager.Instance.UpdateServerAdress(url);

        string userName = PlayerPrefs.GetString("LobbyUserName", string.Empty);
        if (string.IsNullOrEmpty(userName))
        {
            using (SHA1Managed sha1 = new SHA1Managed())
            {
                var hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
                userName = Convert.ToBase64String(hash);
            }
        }

        SharedData.UserName = userName;
        SharedData.SessionId = Guid.NewGuid().ToString();
        PlayerPrefs.SetString("LobbyUserName", userName);
        _userName.text = "ID: " + userName;
        _buildVersion.text = SharedData.BuildVersion;

        _loadingProgress.fillAmount = 0.5f;
        GetVersion();
    }

    /// <summary>
    /// Public so CheckInternetConnection's retry can restart loading. Subscribes to download
    /// progress before sending; ResponeCallback removes the subscription.
    /// </summary>
    public void GetPlayerInfo()
    {
        var requestData = new BaseRequest();

        WebRequestManager.Instance.DownloadProgress += OnDownloadPogress;
        WebRequestManager.Instance.Send<BaseRequest, AppStartupData>(Commands.GetAppStartupData, requestData, ResponeCallback);
    }

    private void OnDownloadPogress(float val)
    {
        // Maps download progress 0..1 onto the bar band 0.5..0.83; for example val 0.6 targets
        // 0.7.
        var targetFill = 0.5f + (val / 3f);
        // SmoothStep with t 0.1 covers only 2.8% of the gap per call: from 0.5 toward 0.7 it gives
        // 0.5056, so the bar eases in over many reports.
        _loadingProgress.fillAmount = Mathf.SmoothStep(_loadingProgress.fillAmount, targetFill, 0.1f);
    }

    /// <summary>
    /// Stores the level config, finds the player's current and next level from _currentExp, updates
    /// the experience and level texts, and only then requests bonus timings.
    /// </summary>
    private void LevelsInfoCallback(LevelsConfig data)
    {
        var levels = data.levels;

        SharedData.SetLevelsConfig(levels);

        // Levels must be sorted by needed_experience. Experience at or above the last threshold
        // keeps the last level, which is then its own next level.
        var currentIndex = levels.Count - 1;
        // The level list must not be empty, since the last entry is read before any search.
        var currentLevel = levels[currentIndex];

        // Picks the level whose range from its needed_experience up to the next level's holds the
        // experience; with thresholds 0, 100, 250 and 180 experience, index 1 is chosen and the
        // next level is at 250. Experience below the first threshold also keeps the last level.
        for (var i = 0; i < levels.Count - 1; i++)
        {
            if (_currentExp >= levels[i].needed_experience && _currentExp < levels[i + 1].needed_experience)
            {
                currentLevel = levels[i];
                currentIndex = i;
            }
        }
        var currentLevelName = currentLevel.name;
        var nextLevel = levels[Math.Min(currentIndex + 1, levels.Count - 1)];

        SharedData.SetPlayerLevel(currentLevel, nextLevel);

        // The first level has no previous level, which selects the raw display below.
        var prevLevel = currentIndex <= 0 ? null : levels[currentIndex - 1];
        _maxExp = nextLevel.needed_experience;

        // From the second level on, experience is shown relative to the current threshold: 180
        // within 100..250 shows 80 of 150. On the first level the raw values are shown.
        if (prevLevel != null)
            _balanceEndExpUi.SetExpTxtNow(
                _currentExp - currentLevel.needed_experience,
                _maxExp - currentLevel.needed_experience);
        else
            _balanceEndExpUi.SetExpTxtNow(_currentExp, _maxExp);
        _balanceEndExpUi.SetLevelTxt(currentLevelName);

        // Bonus timings are requested only after levels arrive; their response reports one request
        // completion.
        GetBonusInfo();
        _levelsRecived = true;
    }

    /// <summary>
    /// Handles the startup data: fills SharedData, sets balance and experience, then starts the
    /// icon download, the levels request, IAP setup, purchase recovery and offers, each reporting
    /// back through its own callback.
    /// </summary>
    private void ResponeCallback(AppStartupData appStartupData)
    {
        WebRequestManager.Instance.DownloadProgress -= OnDownloadPogress;

        // Fixed jump to the start of the offers band, replacing the eased download progress.
        _loadingProgress.fillAmount = 0.67f;

        // The resource base is the games resources URL with the stage appended, resolved per
        // platform by SharedData.
        SharedData.SetResourcesUrl(appStartupData.games.resourcesUrl + appStartupData.stage, Application.platform);

        var gameConfigs = new Dictionary<string, GameConfig>();
        var gameStatuses = new Dictionary<string, GameStatus>();

        // Configs are matched to names by index, so configs must be at least as long as names,
        // while statuses are found by gameName. A duplicate name throws on Dictionary.Add; a game
        // without a status is logged and keeps its config but has no status entry.
        for (int i = 0; i < appStartupData.games.names.Count; i++)
        {
            // AvaibleSymbols is rebuilt from the paytable's symbol ids for each game.
            appStartupData.games.configs[i].AvaibleSymbols = new List<int>();
            foreach (var symbolData in appStartupData.games.configs[i].paytable.symbols)
                appStartupData.games.configs[i].AvaibleSymbols.Add(symbolData.symbol);

            gameConfigs.Add(appStartupData.games.names[i], appStartupData.games.configs[i]);

            var gameStatus = appStartupData.games.statuses.Find(s => s.gameName.Equals(appStartupData.games.names[i]));
            if (gameStatus == null)
            {
                Debug.LogError("Game by id " + appStartupData.games.names[i] + " not have a status!");
            }
            else
            {
                gameStatuses.Add(appStartupData.games.names[i], gameStatus);
            }
        }

        SharedData.SetShowAds(false);

        SharedData.SetGamesConfig(gameConfigs);
        SharedData.SetGamesStatuses(gameStatuses);
        SharedData.CoinsInGift = appStartupData.socials.giftPrizes.coins;
        SharedData.SpinOMeterText = appStartupData.spinMeter.ui.texts;

        // UI texts are built from the general texts and then the socials firebaseUI texts; an
        // elementId present in both throws on Add.
        SharedData.UITexts = new Dictionary<string, string>();
        foreach (var textData in appStartupData.ui.texts)
            SharedData.UITexts.Add(textData.elementId, textData.text);
        foreach (var textData in appStartupData.socials.firebaseUI.texts)
            SharedData.UITexts.Add(textData.elementId, textData.text);

        FindObjectOfType<FacebookStatusUI>().UpdateBonusCoins();

        // Free-spin portions are keyed by gameName, and a repeated gameName throws on Add.
        var freespinsPerGame = new Dictionary<string, List<FreeSpinPortion>>();
        for (var i = 0; i < appStartupData.games.freespins.Count; i++)
        {
            freespinsPerGame.Add(appStartupData.games.freespins[i].gameName, appStartupData.games.freespins[i].portions);
        }

        SharedData.SaveFreeSpins(freespinsPerGame);
        SharedData.AdsConfiguration = appStartupData.ads;
        SharedData.StartBalance = appStartupData.balance.start;
        _balanceEndExpUi.SetBalanceTxt(appStartupData.balanceExperience.balance);
        // Must be set before the levels request below, whose callback reads _currentExp to find
        // the level.
        _currentExp = appStartupData.balanceExperience.experience;

        LoadThemesIcons(appStartupData.games.iconsLocalUrl);

        WebRequestManager.Instance.Send<LevelsConfig>(Commands.GetLevelsConfig, LevelsInfoCallback);

        UnityIAPs unityIAPs = FindObjectOfType<UnityIAPs>();
        // IAP products are initialised from the startup SKUs before incomplete purchases are
        // resolved.
        unityIAPs.Init(appStartupData.skus);

        if (appStartupData.incompletePurchases.Count > 0)
        {
            ResolvePurchaseStatuses(appStartupData.incompletePurchases);
        }

        // Subscribed before InitOffers so progress reported during initialisation reaches the
        // handler.
        FindObjectOfType<OffersShower>().OnOffersDownloads += OnOffersDownloadPogress;
        FindObjectOfType<OffersShower>().InitOffers(appStartupData.offers);
        FindObjectOfType<RewardedVideoController>().OnAppDataRecived();
    }

    private void OnOffersDownloadPogress(float val)
    {
        // Offer progress fills the last band 0.67..1.0; val 0.5 targets 0.83.
        var targetFill = 0.67f + (val / 3f);
        _loadingProgress.fillAmount = Mathf.SmoothStep(_loadingProgress.fillAmount, targetFill, 0.1f);
        // Only full progress marks offers as received; the downloader's MaxDownloads is then
        // raised to 25.
        _offersRecieved = val >= 1f;
        if (_offersRecieved)
            FindObjectOfType<AssetBundleDownloader>().MaxDownloads = 25;
    }

    /// <summary>
    /// Queues the lobby icons bundle with the tag "icons" on the shared downloader;
    /// OnAssetsDownloaded picks out that tag.
    /// </summary>
    private void LoadThemesIcons(string localUrl)
    {
        var path = SharedData.GetPackUrl(localUrl, SharedData.ResourceFor.lobby, SharedData.ResourceType.AssetBundles);
        SharedData.IconsUrl = path;
        FindObjectOfType<AssetBundleDownloader>().OnAssetsDownloaded += OnAssetsDownloaded;
        FindObjectOfType<AssetBundleDownloader>().QueueBundleDownload<ThemeIconsData>(path, false, "icons");
    }

    private void OnAssetsDownloaded(UnityEngine.Object[] assets, object tag)
    {
        // The downloader event is shared, so other bundles' completions are ignored by tag, and
        // the handler stays subscribed until the icons bundle arrives with valid data.
        if (!(tag is string)) return;
        var id = (string)tag;
        if (!id.Equals("icons")) return;

        var iconsData = assets[0] as ThemeIconsData;
        if (iconsData == null)
        {
            Debug.LogError("ThemeIconsData not loaded!");
            return;
        }
        FindObjectOfType<AssetBundleDownloader>().OnAssetsDownloaded -= OnAssetsDownloaded;

        SharedData.ThemeIcons = iconsData.ThemeIcons;
        SharedData.ThemeStates = iconsData.ThemeStates;
        // The pack checks start only after the icons are stored.
        StartCoroutine(WaitDataForIcons());
    }
    /// <summary>
    /// Count of finished pack checks: incremented at once for skipped packs and inside the
    /// last-modified callback for the others.
    /// </summary>
    private int _checkedThemesPack = 0;
    /// <summary>
    /// Counts one pack per game plus one per game with a bonus visual pack, starting each check a
    /// frame apart. With three games, one with a minigame pack, allResourcesCount is 4.
    /// </summary>
    private IEnumerator WaitDataForIcons()
    {
        _checkedThemesPack = 0;
        var gamesData = SharedData.GetGamesData();

        int allResourcesCount = 0;
        foreach (var gameId in gamesData.Keys)
        {
            allResourcesCount++;
            var packThemeUrl = SharedData.GetPackUrl(gamesData[gameId].visualPack.localUrl, SharedData.ResourceFor.theme, SharedData.ResourceType.AssetBundles);
            CheckThemeCallback(gameId, Path.GetFileName(new Uri(packThemeUrl).LocalPath), true, packThemeUrl);
            yield return new WaitForEndOfFrame();
            if (gamesData[gameId].bonusGame != null && gamesData[gameId].bonusGame.visualPack != null)
            {
                allResourcesCount++;
                var packMiniGameUrl = SharedData.GetPackUrl(gamesData[gameId].bonusGame.visualPack.localUrl, SharedData.ResourceFor.minigame, SharedData.ResourceType.AssetBundles);
                CheckThemeCallback(gameId, Path.GetFileName(new Uri(packMiniGameUrl).LocalPath), false, packMiniGameUrl);
                yield return new WaitForEndOfFrame();
            }
        }

        // Waits for all pack checks, then the level config, then the offers, one frame at a time.
        while (_checkedThemesPack != allResourcesCount)
            yield return new WaitForEndOfFrame();
        while (!_levelsRecived)
            yield return new WaitForEndOfFrame();
        while (!_offersRecieved)
            yield return new WaitForEndOfFrame();
        // The bar shows full for one second before the game list is handed over and one completion
        // is reported.
        _loadingProgress.fillAmount = 1f;
        yield return new WaitForSeconds(1f);
        FindObjectOfType<ThemesFiller>().OnGamesListRecived(SharedData.GetGamesData(), SharedData.GetGamesStatuses());
        FindObjectOfType<ScreensManager>().OnRequestComplete();
    }

    /// <summary>
    /// Packs marked as not downloaded in PlayerPrefs count as checked and are skipped. Otherwise
    /// the server's last-modified time is compared with the cached file, and a mismatch clears the
    /// downloaded flag and deletes the cached file.
    /// </summary>
    private void CheckThemeCallback(string gameId, string fileName, bool isTheme, string packThemeUrl)
    {
        if (isTheme && PlayerPrefs.GetInt(gameId + "_ThemeDownloaded", 0) == 0)
        {
            Debug.Log("Theme pack for " + gameId + " is not downloaded, skip");
            _checkedThemesPack++;
            return;
        }

        if (!isTheme && PlayerPrefs.GetInt(gameId + "_MGDownloaded", 0) == 0)
        {
            Debug.Log("Minigame pack for " + gameId + " is not downloaded, skip");
            _checkedThemesPack++;
            return;
        }

        var downloader = FindObjectOfType<AssetBundleDownloader>();
        downloader.GetLastModifiedTime(packThemeUrl, delegate (string dataTime)
        {
            // Incremented before any early return, so a failed lookup still counts and the wait in
            // WaitDataForIcons can finish.
            _checkedThemesPack++;
            if (string.IsNullOrEmpty(dataTime))
            {
                Debug.LogError("CheckThemeCallback for " + packThemeUrl);
                return;
            }
            // An empty time was logged above and leaves the cache unchanged.
            var isSameAsCache = downloader.WebAndCacheFileIsEquals(dataTime, fileName);

            if (!isSameAsCache)
            {
                if (isTheme)
                {
                    Debug.Log("Theme pack for " + gameId + " is old, deleted");
                    PlayerPrefs.SetInt(gameId + "_ThemeDownloaded", 0);
                }
                else
                {
                    Debug.Log("Minigame pack for " + gameId + " is old, deleted");
                    PlayerPrefs.SetInt(gameId + "_MGDownloaded", 0);
                }
                downloader.DeleteFromCache(fileName);
            }
        });
    }

    /// <summary>
    /// Public, and also called after levels load; each response re-initialises the bonus UI.
    /// </summary>
    public void GetBonusInfo()
    {
        WebRequestManager.Instance.Send<BaseRequest, PeriodicBonusTiming>(Commands.GetPeriodicBonusTimings, new BaseRequest(), BonusTimeOutRespone);
    }

    /// <summary>
    /// Stores every timing but configures the UI only for entries with giveOutRule "hourly": a
    /// positive timeout starts a countdown, and zero or less shows the bonus as ready to collect.
    /// </summary>
    private void BonusTimeOutRespone(PeriodicBonusTiming respone)
    {
        SharedData.PeriodicBonuses = respone.timings;
        foreach (var bonus in respone.timings)
        {
            if (bonus.giveOutRule.Equals("hourly"))
            {
                if (bonus.timeout > 0)
                    _bonusUi.InitForTimer(bonus);
                else
                    _bonusUi.InitForGetBonus(bonus);
            }
        }

        FindObjectOfType<ScreensManager>().OnRequestComplete();
    }

    /// <summary>
    /// Refreshes only game statuses and re-fills the theme list if a ThemesFiller is present.
    /// </summary>
    public void ReNewThemes()
    {
        WebRequestManager.Instance.Send<BaseRequest, GameStatuses>(Commands.GetGameStatuses, new BaseRequest(), GameStatusesRespone);
    }

    /// <summary>
    /// A repeated gameName in the response throws on Add before SharedData is updated.
    /// </summary>
    private void GameStatusesRespone(GameStatuses gameStatuses)
    {
        var gsDictionary = new Dictionary<string, GameStatus>();

        for (var i = 0; i < gameStatuses.statuses.Count; i++)
            gsDictionary.Add(gameStatuses.statuses[i].gameName, gameStatuses.statuses[i]);

        SharedData.SetGamesStatuses(gsDictionary);

        if (FindObjectOfType<ThemesFiller>() != null)
        {
            FindObjectOfType<ThemesFiller>().OnGamesListRecived(SharedData.GetGamesData(), SharedData.GetGamesStatuses());
        }
    }

    /// <summary>
    /// Only logs; balance refresh for recovered purchases happens in OnSereverPurchaseOk.
    /// </summary>
    private void OnProductPurchaseSuccessful(string id, string receiptId, string userId, string store)
    {
        Debug.Log("Was restored Purchase: " + id);
    }

    /// <summary>
    /// Handles purchases the server lists as incomplete, one by one. States other than "started"
    /// and "verified" are ignored.
    /// </summary>
    private void ResolvePurchaseStatuses(List<PurchaseData> incompletePurchases)
    {
        foreach (var purchaseStatus in incompletePurchases)
        {
            Debug.Log("[ResolvePurchaseStatuses] Start resolving " + purchaseStatus.skuId);
            switch (purchaseStatus.PurchaseState)
            {
                case "started":
                {
                    // A saved receipt id under "ReceptId_" plus the sku means the store purchase
                    // went through, so it is sent for verification with a Google payload.
                    if (PlayerPrefs.HasKey("ReceptId_" + purchaseStatus.skuId))
                    {
                        VerifyPurchaseRequest.VerifyPurchase requestData = new VerifyPurchaseRequest.VerifyPurchase();
                        requestData.userName = SharedData.UserName;
                        requestData.purchaseId = purchaseStatus.skuId;
                        requestData.payload = new VerifyPurchaseRequest.PayloadGoogle();
                        requestData.payload.type = "google";
                        requestData.payload.token = PlayerPrefs.GetString("ReceptId_" + purchaseStatus.skuId);
                        requestData.payload.packageName = "com.torbetro.crystalslots";
                        WebRequestManager.Instance.Send<VerifyPurchaseRequest.VerifyPurchase, VerifyPurchaseRespone>(Commands.IAPVerifyPurchase, requestData, ResorePurchaseRespone);
                    }
                    else
                    {
                        // With no saved receipt the purchase is aborted with a reason, and no
                        // response is handled.
                        VerifyAbortPurchaseRequest cancelRequest = new VerifyAbortPurchaseRequest();
                        cancelRequest.purchaseId = purchaseStatus.skuId;
                        cancelRequest.abortReason = "Resolve Purchase Statuses: not found receptId";
                        WebRequestManager.Instance.Send(Commands.IAPAbortPurchase, cancelRequest);
                        Debug.Log("[ResolvePurchaseStatuses] Finish resolving " + purchaseStatus.skuId + " - Aborted");
                    }
                }
                    break;
                // Already verified on the server, so it goes straight to the completion popup and
                // balance refresh.
                case "verified":
                    OnSereverPurchaseOk(purchaseStatus.skuId);
                    break;
            }            
        }
    }

    private void ResorePurchaseRespone(VerifyPurchaseRespone verifyPurchaseRespone)
    {
        Debug.Log("[ResolvePurchaseStatuses] Finish resolving " + verifyPurchaseRespone.purchase.skuId + "- VerifyPurchaseRespone");
        // Only the exact value "OK" completes the purchase; any other value is logged as an
        // exception and nothing else changes.
        if (verifyPurchaseRespone.purchase.purchaseVerification.Equals("OK"))
        {
            OnSereverPurchaseOk(verifyPurchaseRespone.purchase.skuId);
        }
        else
        {
            Debug.LogException(new Exception("Purchase failed: " + verifyPurchaseRespone.purchase.purchaseVerification));
        }
    }

    /// <summary>
    /// Shows the completion popup and asks PlayerInfoUi to reload balance and experience.
    /// </summary>
    private void OnSereverPurchaseOk(string purchaseServerId)
    {
        PopupManager.Instance.ShowPurchaseCompletePopup();
        FindObjectOfType<PlayerInfoUi>().GetBalanceAndExp();
    }
}
