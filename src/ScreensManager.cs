using System;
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
    [SerializeField] private SpriteRenderer _slotsFieldShadow;
    [SerializeField] private Image _downloadProgressImage;

    private int _completedRequests;
    private Screen _currentScreen = Screen.Lobby;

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
    }

    public void OnRequestComplete()
    {
        _completedRequests++;
        if (!IsLoading || _completedRequests < StartupRequests) return;

        IsLoading = false;
        _loadingScreen.SetActive(false);
        SwitchTo(Screen.Lobby);
    }

    public void SwitchToLobby()
    {
        SwitchTo(Screen.Lobby);
        // Themes opened by a level reached meanwhile show up.
        FindObjectOfType<LobbyEmu>().ReNewThemes();
    }

    public void PrepareSwitchToSlots()
    {
    }

    public void CancelWaitSwitchToSlots()
    {
    }

    public void SwitchToMiniGame()
    {
    }

    public void MiniGameIsReady()
    {
    }

    public void SwitchToSlotsFromMiniGame()
    {
    }

    private void SwitchTo(Screen screen)
    {
        _currentScreen = screen;
        FindObjectOfType<ScreenObjectsSwitcher>().SwitchToScreen(screen);
        if (ScreenChanged != null) ScreenChanged(screen);
    }
}
