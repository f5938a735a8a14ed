/*
 * Runs one theme tile in the lobby, showing whether the theme is locked by level, not downloaded,
 * downloading or ready, and reacting to taps. Init stores the id, border, lock level and pack
 * URLs. ReInit, also run from OnEnable, rereads the downloaded flags from PlayerPrefs and sets
 * animator State (2 locked, 3 not downloaded, 4 downloading, 1 ready). Downloads go through the
 * scene's AssetBundleDownloader in two stages, theme bundle then mini-game bundle when one exists,
 * each handler filtering shared events by tag. Completion writes the PlayerPrefs flags, then idles
 * the tile or sends a PrepareGame request.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components.MiniGames;
using Assets.Scripts.Components.Skin;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Popup;
using TMPro;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;

public class ThemeIcon : MonoBehaviour
{
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private Animator _buttonAnimator;
	[SerializeField]
	private SkeletonAnimation _spineAnimation;
	[SerializeField]
	private Image _icon;
	[SerializeField]
	private Image _border;
	[SerializeField]
	private TextMeshProUGUI _avaibleText;
	[SerializeField]
	private Image _loadingProgress;
	[SerializeField]
	private TextMeshProUGUI _loadingText;
	[SerializeField]
	private TextMeshProUGUI _labelText;
	[SerializeField]
	private ThemeIconLocked _lockedIcon;

	private Image _bigIconDownloadProgress;
	private bool _downloaded;
	private bool _downloading;
	private string _themeId;
	/// <summary>
	/// -1 means not locked by level; any other value is an index into SharedData.GetLevels(), whose
	/// name is shown as the unlock level.
	/// </summary>
	private int _avaibleAtLevel;
	private float _downloadingProgress;
	/// <summary>
	/// When the mini-game URL stays empty, the download is a single stage and DownloadProgress maps
	/// the theme bundle over the full 0 to 100%.
	/// </summary>
	private string _visualPackThemeUrl;
	private string _visualPackMiniGameUrl;

	private bool _inited;

	/// <summary>
	/// True once the theme bundle is done and the mini-game bundle is running; ReInit uses it to
	/// pick which completion handler to reattach.
	/// </summary>
	private bool _mgDownloading;
	private bool _isDefaultDownload;
	/// <summary>
	/// Set by DownloadAndRun; when the download finishes it makes MiniGameDownloadedDone send
	/// PrepareGame instead of idling the tile.
	/// </summary>
	private bool _callThemeDownloaded;

	public Sprite Sprite { get { return _icon.sprite; } }

	public bool IsDownloaded
	{
		get
		{
			return _downloaded;
		}
	}

	public string ThemeId
	{
		get
		{
			return _themeId;
		}
	}

	public void Init(string themeId, Sprite icon, ThemeIconsData.ThemeState state, string status, int level, bool defaultDownload)
	{
		_themeId = themeId;
		_icon.sprite = icon;
		_border.sprite = state.Border;
		// A state id of "Default" leaves the label's existing text unchanged.
		if (!state.StateId.Equals("Default")) {
			_labelText.text = state.StateId;
		}
		// Only "closedByLevel" locks the tile: that status with level 3 stores 3, and any other
		// status stores -1.
		_avaibleAtLevel = status.Equals("closedByLevel") ? level : -1;
		_isDefaultDownload = defaultDownload;
		var gameData = SharedData.GetGameData(_themeId);
		_visualPackThemeUrl = SharedData.GetPackUrl(gameData.visualPack.localUrl, SharedData.ResourceFor.theme, SharedData.ResourceType.AssetBundles);
		var mgGameData = SharedData.GetGameData(_themeId).bonusGame;
		if (mgGameData != null && mgGameData.visualPack != null) {
			_visualPackMiniGameUrl = SharedData.GetPackUrl(mgGameData.visualPack.localUrl, SharedData.ResourceFor.minigame, SharedData.ResourceType.AssetBundles);
		}
		_inited = true;
	}

	public void OnEnable()
	{
		if (!_inited) {
			return;
		}

		_loadingText.text = "0%";

		// A null status keeps the lock level from Init or the last ReInit and only refreshes the
		// visuals.
		ReInit(null, 0);
	}

	public void ReInit(string status, int level)
	{
		if (!_inited) {
			return;
		}

		// Both handlers are detached first so repeated ReInit calls, one per enable, never stack
		// subscriptions; removing a handler that is not attached does nothing.
		FindObjectOfType<AssetBundleDownloader>().OnDownloaded -= OnThemeDownloaded;
		FindObjectOfType<AssetBundleDownloader>().OnDownloaded -= OnMiniGameDownloaded;
		if (!string.IsNullOrEmpty(status)) {
			_avaibleAtLevel = status.Equals("closedByLevel") ? level : -1;
		}
		// Ready only when both flags are 1; MiniGameDownloadedDone writes them together.
		_downloaded = (PlayerPrefs.GetInt(_themeId + "_ThemeDownloaded", 0) == 1) && (PlayerPrefs.GetInt(_themeId + "_MGDownloaded", 0) == 1);
		if (_avaibleAtLevel != -1) {
			_avaibleText.text = SharedData.GetLevels()[_avaibleAtLevel].name;
			if (_animator != null) {
				_animator.SetInteger("State", 2);
			}

			if (_spineAnimation != null) {
				StartCoroutine(WaitStateAndPlayAnim("LevelUnavaible", true));
			}
			// Locked tiles stop here, so they never start a default download.
			return;
		} else {
			// The tile's Button sits on the parent object.
			transform.parent.GetComponent<Button>().interactable = true;
			if (!_downloaded) {
				if (!_downloading) {
					if (_animator != null) {
						_animator.SetInteger("State", 3);
					}
				} else {
					// A tile re-enabled mid-download listens again for whichever stage is running.
					if (!_mgDownloading) {
						FindObjectOfType<AssetBundleDownloader>().OnDownloaded += OnThemeDownloaded;
					} else {
						FindObjectOfType<AssetBundleDownloader>().OnDownloaded += OnMiniGameDownloaded;
					}

					if (_animator != null) {
						_animator.SetInteger("State", 4);
					}

					if (_spineAnimation != null) {
						StartCoroutine(WaitStateAndPlayAnim("StartLoading", false));
					}

					_loadingText.text = "0%";
					_loadingText.ForceMeshUpdate(true);
				}
			} else {
				if (_animator != null) {
					_animator.SetInteger("State", 1);
				}

				if (_spineAnimation != null) {
					StartCoroutine(WaitStateAndPlayAnim("Idle", true));
				}
			}
		}

		// For a theme marked for default download, WaitThemesLoading later simulates a tap once
		// the lobby data has arrived.
		if (_isDefaultDownload && !_downloaded) {
			StartCoroutine(WaitThemesLoading());
		}
	}

	/// <summary>
	/// A failed download frees the tile, so a later tap tries again.
	/// </summary>
	private void OnError(string msg)
	{
		FindObjectOfType<AssetBundleDownloader>().OnDownloaded -= OnThemeDownloaded;
		FindObjectOfType<AssetBundleDownloader>().OnDownloaded -= OnMiniGameDownloaded;
		FindObjectOfType<AssetBundleDownloader>().Error -= OnError;
		_downloading = false;
		_mgDownloading = false;
		if (_animator != null) {
			_animator.SetInteger("State", 3);
		}
		PopupManager.Instance.ShowErrorPopup("Oops, something went worng, please try again later\n" + msg);
	}

	private void Download()
	{
		if (_downloaded) {
			return;
		}

		_downloading = true;
		_downloadingProgress = 0;
		_loadingText.text = "0%";
		_loadingText.ForceMeshUpdate(true);

		// The theme id is the download tag, which OnThemeDownloaded compares so completions of
		// other tiles' downloads on the shared downloader are ignored.
		FindObjectOfType<AssetBundleDownloader>().OnDownloaded += OnThemeDownloaded;
		FindObjectOfType<AssetBundleDownloader>().Error += OnError;
		FindObjectOfType<AssetBundleDownloader>().QueueBundleDownload<SkinData>(_visualPackThemeUrl, true, _themeId, DownloadProgress);
		Debug.Log(_themeId + " start downloading");
	}

	public void DownloadAndRun()
	{
		if (_downloading) {
			return;
		}

		// Once this is set, both progress callbacks also fill this screen-wide progress image.
		_bigIconDownloadProgress = FindObjectOfType<ScreensManager>().DownloadProgressImage;
		_bigIconDownloadProgress.transform.parent.gameObject.SetActive(true);

		Download();

		_callThemeDownloaded = true;
	}

	public void OnBtnClick()
	{
		_buttonAnimator.SetTrigger("OnClick");
		// Any lock panel opened by any tile is closed first, through the shared
		// SharedData.LastLockedAnimator.
		if (SharedData.LastLockedAnimator != null) {
			SharedData.LastLockedAnimator.SetBool("IsOpen", false);
		}

		// A locked tile only toggles its own panel and records it as the last one opened.
		if (_avaibleAtLevel != -1) {
			_lockedIcon.OnBtnClick();
			SharedData.LastLockedAnimator = _lockedIcon.LockedAnimator;
			return;
		}

		SharedData.LastLockedAnimator = null;

		if (_downloading) {
			return;
		}

		// Taps are ignored until ThemesFiller reports the theme list as received.
		if (!FindObjectOfType<ThemesFiller>().ThemesRecived) {
			return;
		}

		PopupManager.Instance.OnClickForClose();
		if (!_downloaded) {
			Debug.Log("Download theme " + _themeId);
			if (_animator != null) {
				_animator.SetInteger("State", 4);
			}

			if (_spineAnimation != null) {
				StartCoroutine(WaitStateAndPlayAnim("StartLoading", false));
			}
			
			Download();
		} else {
			LoadTheme();
		}

		// Analytics are sent only for taps that reach a download or a load.
		Analytics.CustomEvent("Lobby.GameIconPressed", new Dictionary<string, object> { { "Theme", _themeId } });
		GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Lobby.").SetEventAction("GameIconPressed").SetEventLabel(_themeId));
		AppsFlyer.trackRichEvent("Lobby.GameIconPressed", new Dictionary<string, string> { { "Theme", _themeId } });
	}

	private void DownloadProgress(float val)
	{
		// With a mini-game the theme bundle fills the first half: val 0.6 gives 0.3, text "30%",
		// overlay fill 0.7. The "###" format prints an empty string for 0, hence the "0" fallback.
		_downloadingProgress = !string.IsNullOrEmpty(_visualPackMiniGameUrl) ? val / 2 : val;
		var stringVal = (_downloadingProgress * 100).ToString("###");
		if (string.IsNullOrEmpty(stringVal) || _downloadingProgress < 0) {
			stringVal = "0";
		}

		_loadingText.text = stringVal + "%";
		_loadingText.ForceMeshUpdate();
		// The overlay's fill shrinks as progress grows, while the big image fills up.
		_loadingProgress.fillAmount = 1 - _downloadingProgress;

		if (_bigIconDownloadProgress != null) {
			_bigIconDownloadProgress.fillAmount = _downloadingProgress;
		}
	}

	private void DownloadProgressMg(float val)
	{
		// The mini-game bundle fills the second half: val 0.4 gives 0.5 + 0.2 = 0.7 and "70%".
		_downloadingProgress = 0.5f + val / 2;
		var stringVal = (_downloadingProgress * 100).ToString("###");
		if (string.IsNullOrEmpty(stringVal) || _downloadingProgress < 0) {
			stringVal = "50";
		}

		_loadingText.text = stringVal + "%";
		_loadingText.ForceMeshUpdate();
		_loadingProgress.fillAmount = 1 - _downloadingProgress;

		if (_bigIconDownloadProgress != null) {
			_bigIconDownloadProgress.fillAmount = _downloadingProgress;
		}
	}

	private void OnThemeDownloaded(object tag)
	{
		// Only a string tag equal to this tile's theme id counts.
		if (!(tag is string)) {
			return;
		}

		var themeId = (string)tag;

		if (!_themeId.Equals(themeId)) {
			return;
		}

		Debug.Log("End theme downloading " + _themeId);
		FindObjectOfType<AssetBundleDownloader>().OnDownloaded -= OnThemeDownloaded;
		FindObjectOfType<AssetBundleDownloader>().Error -= OnError;

		// Without a mini-game pack the theme bundle alone completes the download.
		if (string.IsNullOrEmpty(_visualPackMiniGameUrl)) {
			MiniGameDownloadedDone();
			return;
		}

		_mgDownloading = true;
		FindObjectOfType<AssetBundleDownloader>().OnDownloaded += OnMiniGameDownloaded;
		FindObjectOfType<AssetBundleDownloader>().Error += OnError;
		// The mini-game download is tagged with its own URL, which OnMiniGameDownloaded matches.
		FindObjectOfType<AssetBundleDownloader>().QueueBundleDownload<MiniGameData>(_visualPackMiniGameUrl, true, _visualPackMiniGameUrl, DownloadProgressMg);
	}

	private void OnMiniGameDownloaded(object tag)
	{
		if (!(tag is string)) {
			return;
		}

		var url = (string)tag;

		if (!url.Equals(_visualPackMiniGameUrl)) {
			return;
		}

		FindObjectOfType<AssetBundleDownloader>().OnDownloaded -= OnMiniGameDownloaded;
		FindObjectOfType<AssetBundleDownloader>().Error -= OnError;
		MiniGameDownloadedDone();
	}

	private void MiniGameDownloadedDone()
	{
		Debug.Log("End mg downloading " + _themeId);
		// Both flags are set even when there was no mini-game, so ReInit's two-flag check passes
		// next time.
		PlayerPrefs.SetInt(_themeId + "_ThemeDownloaded", 1);
		PlayerPrefs.SetInt(_themeId + "_MGDownloaded", 1);
		PlayerPrefs.Save();
		_downloaded = true;
		_downloading = false;
		_mgDownloading = false;

		if (_callThemeDownloaded) {//если это загрузили на экран выбора слота
			var request = new BaseGameRequest();
			request.gameName = _themeId;
			WebRequestManager.Instance.Send<BaseGameRequest, PrepareGameResponse>(Commands.PrepareGame, request, OnPrepareGameResponse);
		} else {
			// Otherwise the tile switches to its ready look.
			if (_animator != null) {
				_animator.SetInteger("State", 1);
			}

			if (_spineAnimation != null) {
				StartCoroutine(WaitStateAndPlayAnim("Idle", true));
			}
		}
	}

	private IEnumerator WaitStateAndPlayAnim(string animClipname, bool loop)
	{
		// The Spine state can be null until the skeleton has initialised, so this waits frame by
		// frame.
		while (_spineAnimation.state == null) {
			yield return new WaitForEndOfFrame();
		}

		// Any exception from SetAnimation, such as for a clip name the skeleton lacks, is
		// discarded and the current animation stays.
		try {
			_spineAnimation.state.SetAnimation(0, animClipname, loop);
		} catch (System.Exception) {
			
		}
	}

	private void OnPrepareGameResponse(PrepareGameResponse data)
	{
		// Stores the prepared game's strips and bonus progress in SharedData.
		SharedData.Strips = data.stripsInfo;
		SharedData.CollectBonusGame = data.bonusProgress;
		FindObjectOfType<ScreensManager>().CancelWaitSwitchToSlots();/*хз че с лобби делать, т.к. по кнопке покупки даунлоад и 
																	    ресив локут, поэтому я просто отменяю медленный свитч */
	}

	private void LoadTheme()
	{
		Debug.Log("Load theme " + _themeId);
		// The chosen theme id is kept under the LobbyThemeId key, then ThemesFiller.MoveTheme
		// takes over and this tile hides itself.
		PlayerPrefs.SetString("LobbyThemeId", _themeId);
		FindObjectOfType<ThemesFiller>().MoveTheme(_themeId);
		gameObject.SetActive(false);
	}

	private IEnumerator WaitThemesLoading()
	{
		var themesFiller = FindObjectOfType<ThemesFiller>();
		// Waits for both the theme list and the offers, then calls OnBtnClick as if tapped, which
		// starts the download unless the tile is already downloaded or downloading.
		while (!themesFiller.ThemesRecived) {
			yield return new WaitForEndOfFrame();
		}
		
		var lobby = FindObjectOfType<LobbyEmu>();
		while (!lobby.OffersDownloaded) {
			yield return new WaitForEndOfFrame();
		}
		OnBtnClick();
	}

	public void Disable()
	{
		// Closes whichever lock panel was opened last; SharedData.LastLockedAnimator itself is
		// left unchanged.
		if (SharedData.LastLockedAnimator != null) {
			SharedData.LastLockedAnimator.SetBool("IsOpen", false);
		}
	}
}
