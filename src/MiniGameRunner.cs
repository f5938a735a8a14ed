/*
 * Routes the special symbols of a spin to free spins or a bonus mini game, one at a time from a
 * queue. SetSpecials fills the queue and СheckBonuses takes the next entry: UseSpecial either acts
 * at once during free spins or asks SlotsUI to switch screens, and ActivateBonus later acts on the
 * stored entry. For a bonus game, Run stores the prize in MiniGameSharedData and switches the
 * screen. A coroutine then waits for the screens manager before downloading the mini game bundle,
 * whose MiniGameData GetMiniGameVisualData later reads by theme. The runner also keeps a list of
 * sticky bar grid positions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.MiniGames;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.SlotsUI;
using Assets.Scripts.UI.SlotsUI.BottomPanel;
using UnityEngine;

public class MiniGameRunner : MonoBehaviour
{
    /// <summary>
    /// Set only through SetMiniGameConfig, which ignores configs without a visual pack URL; Run
    /// refuses to start while it is null.
    /// </summary>
    public MiniGameConfig BonusGameCofig { get; private set; }

    private bool _skip;
    /// <summary>
    /// Specials from one spin in arrival order; each is processed only when СheckBonuses is called
    /// again.
    /// </summary>
    private Queue<SpecialSymbolData> _specialsForActivate;
    public struct SpecialSymbolData
    {
        public SpinResult.SpecialData Special;
        public List<FreeSpinPortion> FreeSpins;
    }
    /// <summary>
    /// The special last taken from the queue; ActivateBonus acts on this value.
    /// </summary>
    private SpecialSymbolData _currentBonus;
    public float FreeSpinsWinMult;
    private MiniGameData _loadedMiniGameData;
    private AssetBundleDownloader _assetBundleDownloader;
    private ScreensManager _cachedScreensManager;
    /// <summary>
    /// URL of the requested bundle; OnAssetsDownloaded ignores downloads tagged with any other
    /// value.
    /// </summary>
    string _mgUrl;

    private void Awake()
    {
        _specialsForActivate = new Queue<SpecialSymbolData>(5);
        _assetBundleDownloader = FindObjectOfType<AssetBundleDownloader>();
        _cachedScreensManager = FindObjectOfType<ScreensManager>();
    }

    /// <summary>
    /// The downloader event is shared, so the tag is compared with _mgUrl. After a match the
    /// handler unsubscribes before checking the assets, so a bundle without a matching MiniGameData
    /// logs an error and MiniGameIsReady is never called.
    /// </summary>
    private void OnAssetsDownloaded(UnityEngine.Object[] assets, object tag)
    {
        if (!(tag is string)) {
            return;
        }
        var url = tag as string;
        if (!_mgUrl.Equals(url)) {
            return;
        }

        _assetBundleDownloader.OnAssetsDownloaded -= OnAssetsDownloaded;
        MiniGameData mgData = null;
        for (var i = 0; i < assets.Length; i++)
        {
            // If several assets match the current type, the last one wins.
            if (assets[i] is MiniGameData && (assets[i] as MiniGameData).MiniGameType == MiniGameSharedData.MiniGameType.ToString())
            {
                mgData = assets[i] as MiniGameData;
            }
        }

        if (mgData == null)
        {
            Debug.LogError("[MiniGameRunner] mgData not loaded!");
            return;
        }
        Debug.Log("[MiniGameRunner] OnAssetsDownloaded " + mgData.MiniGameType);
        _loadedMiniGameData = mgData;

        _cachedScreensManager.MiniGameIsReady();
    }

    /// <summary>
    /// Stores the prize in MiniGameSharedData. WinValue is fsCount for free spins and coinsCount
    /// otherwise, and the prize id is kept only for coin prizes. A missing id is logged but does
    /// not stop the game. The theme and bet index are saved, the download wait starts, and then the
    /// screen switches.
    /// </summary>
    public void Run(SpinResult.MiniGameResultType mgType, string prizecoinsId, float winMult, float fsCount, float coinsCount)
    {
        if(BonusGameCofig == null || string.IsNullOrEmpty(BonusGameCofig.visualPack.localUrl))
        {
            Debug.LogException(new System.Exception("Mini Game nor have BonusGameCofig or visualPack!"));
            return;
        }

        var bonusType = BonusGameCofig.type;

        if (mgType != SpinResult.MiniGameResultType.freespins && string.IsNullOrEmpty(prizecoinsId))
        {
            Debug.LogError("BUG: prizecoinsId is null!");
        }

        FreeSpinsWinMult = winMult;
        MiniGameSharedData.MiniGameType = bonusType;					
        if (mgType == SpinResult.MiniGameResultType.freespins) {
            MiniGameSharedData.WinValue = fsCount;
        } else {
            MiniGameSharedData.WinValue = coinsCount;
        }			
        MiniGameSharedData.WinType = mgType;
        PlayerPrefs.SetString("FromMiniGame", SharedData.ThemeId);
        FindObjectOfType<BetsBlock>().SaveBetIndx();
        MiniGameSharedData.SkipMiniGame = _skip;

		if (mgType != SpinResult.MiniGameResultType.freespins)
		{
            MiniGameSharedData.PrizeCoinsId = prizecoinsId;
		}
		StartCoroutine(WaitMGSplashScreen());
		LoadSceneMinigame();
	}
	
	/// <summary>
	/// Waits frame by frame until the screens manager allows the mini game to initialize. It
	/// subscribes to the download event before queuing the bundle so the completion is not missed.
	/// </summary>
	private IEnumerator WaitMGSplashScreen() {
        while (!_cachedScreensManager.MayMGInit) {
            yield return new WaitForEndOfFrame();
        }
        _mgUrl = SharedData.GetPackUrl(BonusGameCofig.visualPack.localUrl, SharedData.ResourceFor.minigame, SharedData.ResourceType.AssetBundles);
        _assetBundleDownloader.OnAssetsDownloaded += OnAssetsDownloaded;
        _assetBundleDownloader.QueueBundleDownload<MiniGameData>(_mgUrl, false, _mgUrl);
    }

    /// <summary>
    /// Returns null after logging when no bundle is loaded or no entry matches the theme;
    /// miniGameType only appears in the messages.
    /// </summary>
    public MiniGameData.VisualData GetMiniGameVisualData(string themeId, SpinResult.MiniGameType miniGameType)
    {
        if(_loadedMiniGameData == null)
        {
            Debug.LogException(new System.Exception("Not found mini game by type " + miniGameType));
            return null;
        }

        var visualData = _loadedMiniGameData.VisualSettings.Find(vs => vs.ThemeId == themeId);
        if(visualData == null)
        {
            Debug.LogException(new System.Exception("Not found visual data for mini game by type " + miniGameType + " and skin id " + themeId));
            return null;
        }
        return visualData;
    }

    private void LoadSceneMinigame()
    {
        _cachedScreensManager.SwitchToMiniGame();
    }
    
    public void Back()
    {
        Debug.Log("[MiniGameRunner] Back");
        // A missing MiniGameFromLobby key reads as 0, which means back to slots;
        // ActivateBonusAction sets it to 0 before starting a bonus game.
        if (PlayerPrefs.GetInt("MiniGameFromLobby", 0) == 0)
        {
            _cachedScreensManager.SwitchToSlotsFromMiniGame();
        }
        else
        {
            _cachedScreensManager.SwitchToLobby();
        }
    }

    /// <summary>
    /// Returns false when nothing is queued; otherwise it dequeues one special, routes it through
    /// UseSpecial and returns true.
    /// </summary>
    public bool СheckBonuses()
    {
        if (_specialsForActivate == null) return false;
        if (_specialsForActivate.Count == 0) return false;
	    _currentBonus = _specialsForActivate.Dequeue();
	    UseSpecial(_currentBonus);
	    
        return true;
    }

    public void SetSkip(bool skip)
    {
        _skip = skip;
    }

    public void ActivateBonus()
    {
        ActivateBonusAction(_currentBonus.Special, _currentBonus.FreeSpins);
    }

    private void UseSpecial(SpecialSymbolData symbol)
    {
        // A special without a prize is dropped, and the next one waits for another СheckBonuses
        // call.
        if (symbol.Special.prize == null)
        {
            return;
        }
		
        FreeSpinsWinMult = symbol.Special.prize.win_mult;
        MiniGameSharedData.WinSymbolsCount = symbol.Special.positions.Length;
        // During free spins the bonus starts at once instead of going through a SlotsUI screen.
        if (FindObjectOfType<FreeSpinsController>().FreeSpins)
        {
            ActivateBonusAction(symbol.Special, symbol.FreeSpins);
            return;
        }

        switch (symbol.Special.action)
        {
            case SpinResult.SpecialAction.runFreeSpins:
                FindObjectOfType<SlotsUI>().SwitchToRunFreeSpins(symbol.Special.prize.text);
                break;
            case SpinResult.SpecialAction.runBonusGame:
                FindObjectOfType<SlotsUI>().SwitchToRunMiniGame(symbol.Special.prize);
                break;
            case SpinResult.SpecialAction.runAnimation:
                // An animation-only special needs no screen, so the next queued special is taken
                // right away.
                СheckBonuses();
                break;
        }
    }


    /// <summary>
    /// Starts the bonus itself; actions other than free spins and bonus game do nothing. Coin
    /// prizes are passed as current_bet_mult times the last bet, for example 20 × 5 = 100.
    /// </summary>
    private void ActivateBonusAction(SpinResult.SpecialData special, List<FreeSpinPortion> fsData)
    {
        switch (special.action)
        {
            case SpinResult.SpecialAction.runFreeSpins:
                Debug.Log("ActivateBonusAction runFreeSpins");
                FindObjectOfType<FreeSpinsController>().ActivateFreeSpins(fsData);
                break;
            case SpinResult.SpecialAction.runBonusGame:
                PlayerPrefs.SetInt("MiniGameFromLobby", 0);
                Run(special.prize.type, 
                    special.prize.prizecoinsId, 
                    special.prize.win_mult,  
                    special.prize.count,
                    special.prize.current_bet_mult*SharedData.LastUsedBet);
                break;
        }
    }

    /// <summary>
    /// Queues all specials, then processes only the first; the next one is taken when a bonus game
    /// or a free-spin round ends.
    /// </summary>
    public void SetSpecials(List<SpecialSymbolData> specials)
    {
        // An empty list changes nothing and processes no queued special.
        if (specials.Count > 0)
        {
            foreach (var spec in specials)
            {
                _specialsForActivate.Enqueue(spec);
            }
            СheckBonuses();
        }
    }

    /// <summary>
    /// A grid position given as two coordinates. Equals compares both, which lets List.Contains in
    /// SaveStickedBar skip duplicates.
    /// </summary>
    public struct StickedBar
    {
        public int IPos;
        public int JPos;

        public StickedBar(int i, int j)
        {
            IPos = i;
            JPos = j;
        }

        public override bool Equals(object obj)
        {
            if (obj.GetType() != typeof(StickedBar))
            {
                return false;
            }

            return IPos == ((StickedBar) obj).IPos && JPos == ((StickedBar) obj).JPos;
        }
    }

	/// <summary>
	/// Created lazily on the first save, so GetSickedBars returns null until a bar is saved.
	/// </summary>
	private List<StickedBar> _savedStickedBars;
	
	public void SaveStickedBar(int i, int j)
	{
		if (_savedStickedBars == null)
			_savedStickedBars = new List<StickedBar>(30);

        var bar = new StickedBar(i, j);
        if (_savedStickedBars.Contains(bar))
        {
            return;
        }

        _savedStickedBars.Add(bar);
    }
	
	public void DeleteStickedBar(int i, int j)
	{
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, so changes by callers affect the saved bars.
    /// </summary>
    public List<StickedBar> GetSickedBars()
    {
        return _savedStickedBars;
    }

    /// <summary>
    /// Configs without a visual pack URL are ignored, and any config set earlier stays in use.
    /// </summary>
    public void SetMiniGameConfig(MiniGameConfig bonusGame)
    {
	    if (bonusGame == null || bonusGame.visualPack==null)
	    {
		    return;
	    }
	    
        if (string.IsNullOrEmpty(bonusGame.visualPack.localUrl))
        {
            return;
        }
        BonusGameCofig = bonusGame;
    }

    /// <summary>
    /// Drops pending specials so none start after leaving; _currentBonus is left as it is.
    /// </summary>
    public void BackToLobby()
    {
        if (_specialsForActivate == null) return;
        _specialsForActivate.Clear();
    }
}
