using System;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.MiniGames;
using Assets.Scripts.Components.Skin;
using Assets.Scripts.Components.WinCombo;
using Assets.Scripts.Offers;
using Assets.Scripts.UI;
using Assets.Scripts.UI.SlotsUI;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Owns the loading screen and the switching between the lobby, the slots and the mini games.
/// Loading ends once the start-up requests have all completed.
/// </summary>
public class ScreensManager : MonoBehaviour
{
    public enum Screen
    {
        Lobby,
        Slots,
        MiniGame,
        Both
    }

    /// <summary>
    /// Bonus timings, offers and the lobby icons each report one completed request.
    /// </summary>
    private const int StartupRequests = 3;

    [SerializeField] private GameObject _loadingScreen;
    [SerializeField] private GameObject _miniGameSplash;
    [SerializeField] private float _miniGameSplashTime = 1f;
    [SerializeField] private SpriteRenderer _slotsFieldShadow;
    [SerializeField] private Image _downloadProgressImage;

    private int _completedRequests;
    private Screen _currentScreen = Screen.Lobby;
    private bool _waitSwitchToSlots;

    public event Action<Screen> ScreenChanged;

    public bool IsLoading { get; private set; }

    public bool MayMGInit { get; private set; }

    /// <summary>
    /// Reads Lobby while loading.
    /// </summary>
    public Screen CurrentScreen
    {
        get { return IsLoading ? Screen.Lobby : _currentScreen; }
    }

    public SpriteRenderer SlotsFieldShadow
    {
        get { return _slotsFieldShadow; }
    }

    public Image DownloadProgressImage
    {
        get { return _downloadProgressImage; }
    }

    private void Awake()
    {
        IsLoading = true;
        _loadingScreen.SetActive(true);
        _miniGameSplash.SetActive(false);
    }

    public void OnRequestComplete()
    {
        _completedRequests++;
        if (!IsLoading || _completedRequests < StartupRequests) return;

        IsLoading = false;
        _loadingScreen.SetActive(false);
        SwitchTo(Screen.Lobby);
        // The update gate ends loading without the start-up data.
        if (SharedData.SpinOMeterText != null)
            FindObjectOfType<SpinOMeterUI>().GetData();
    }

    /// <summary>
    /// Leaves the slots or a mini game: the slot screen is cleaned up, and themes opened by a level
    /// reached meanwhile show up.
    /// </summary>
    public void SwitchToLobby()
    {
        if (_currentScreen != Screen.Lobby)
        {
            FindObjectOfType<SlotsUI>().Reset();
            FindObjectOfType<WinsBlock>().ToLobby();
            FindObjectOfType<WinCombos>().ResetData();
            FindObjectOfType<MiniGameRunner>().BackToLobby();
            FindObjectOfType<Paytable>().Destroy();
            FindObjectOfType<ReelSounds>().StopAllSounds();
            FindObjectOfType<BaseBarSpinner>().ClearField();
            FindObjectOfType<SoundsForUI>().SwitchMusicToLobby();
        }
        SwitchTo(Screen.Lobby);
        FindObjectOfType<LobbyEmu>().ReNewThemes();
    }

    /// <summary>
    /// A theme was chosen in the lobby; the switch waits for its PrepareGame reply.
    /// </summary>
    public void PrepareSwitchToSlots()
    {
        SharedData.ThemeId = PlayerPrefs.GetString("LobbyThemeId");
        _waitSwitchToSlots = true;
    }

    /// <summary>
    /// The PrepareGame reply is in: the theme's skin is loaded, then the slot screen opens.
    /// </summary>
    public void CancelWaitSwitchToSlots()
    {
        if (!_waitSwitchToSlots) return;
        _waitSwitchToSlots = false;

        var url = SharedData.GetPackUrl(SharedData.GetGameData(SharedData.ThemeId).visualPack.localUrl, SharedData.ResourceFor.theme);
        var downloader = FindObjectOfType<AssetBundleDownloader>();
        Action<UnityEngine.Object[], object> onSkin = null;
        onSkin = (assets, tag) =>
        {
            if (!url.Equals(tag)) return;
            downloader.OnAssetsDownloaded -= onSkin;
            EnterSlots((SkinData)assets[0]);
        };
        downloader.OnAssetsDownloaded += onSkin;
        downloader.QueueBundleDownload<SkinData>(url, false, url);
    }

    private void EnterSlots(SkinData skin)
    {
        var themeId = SharedData.ThemeId;
        FindObjectOfType<MiniGameRunner>().SetMiniGameConfig(SharedData.GetGameData(themeId).bonusGame);
        SwitchTo(Screen.Slots);

        SkinManager.Instance.SetSkin(skin);
        FindObjectOfType<BaseBarSpinner>().CreateField();
        var slotsUI = FindObjectOfType<SlotsUI>();
        slotsUI.Init();
        slotsUI.ChangeState(SlotMachineState.Ready);
        slotsUI.ChangeState(SlotMachineState.Spins);

        var freeSpins = SharedData.GetFreeSpins(themeId);
        if (freeSpins != null && freeSpins.Count > 0)
            FindObjectOfType<FreeSpinsController>().ActivateFreeSpins(freeSpins);
        FindObjectOfType<SpinOMeterUI>().GetData();
        FindObjectOfType<SoundsForUI>().PlayThemeMusic(skin.Music);
        FindObjectOfType<OffersShower>().ShowOffer(OfferTrigger.OnThemeOpen);
    }

    /// <summary>
    /// Shows the splash, then lets the mini game load; MiniGameIsReady shows it.
    /// </summary>
    public void SwitchToMiniGame()
    {
        MayMGInit = false;
        _miniGameSplash.SetActive(true);
        StartCoroutine(WaitSplash());
    }

    private IEnumerator WaitSplash()
    {
        yield return new WaitForSeconds(_miniGameSplashTime);
        MayMGInit = true;
    }

    public void MiniGameIsReady()
    {
        MayMGInit = false;
        _miniGameSplash.SetActive(false);
        SwitchTo(Screen.MiniGame);
    }

    /// <summary>
    /// Back on the slots after a bonus game: free spins it won start, else the next queued special
    /// runs, and paused auto spins go on.
    /// </summary>
    public void SwitchToSlotsFromMiniGame()
    {
        SwitchTo(Screen.Slots);
        if (MiniGameSharedData.NeedRequestFreeSpins)
            FindObjectOfType<FreeSpinsController>().ActivateFreeSpins(null);
        else
            FindObjectOfType<MiniGameRunner>().СheckBonuses();
        FindObjectOfType<SlotsUI>().UnPauseAutoSpins();
    }

    private void SwitchTo(Screen screen)
    {
        _currentScreen = screen;
        FindObjectOfType<ScreenObjectsSwitcher>().SwitchToScreen(screen);
        if (ScreenChanged != null) ScreenChanged(screen);
    }
}
