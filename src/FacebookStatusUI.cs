/*
 * Drives the Facebook panel from events of FBServerController, FBHelper and ScreensManager, all
 * subscribed in Awake. Those events set _connectState and the login button's Status parameter,
 * which is 1 when logged out or on error and 2 when logged in or connected. Opening the friends or
 * gifts block picks a block state from _connectState. ShowSendGift stores the friend id and
 * disables sending while a delay entry exists, and SendGift sends to that stored id.
 */
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.UI.FacebookUI;
using Assets.Scripts.UI.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace

public class FacebookStatusUI : MonoBehaviour
{
	[SerializeField] private Animator _fbLoginBtnAnimator;
	[SerializeField] private Animator _mainBlockAnimator;
	[SerializeField] private Animator _giftsBlockAnimator;
	[SerializeField] private Animator _friendsBlockAnimator;
	[SerializeField] private TextMeshProUGUI _giftsInfoText;
	[SerializeField] private TextMeshProUGUI _giftsCountText;
	[SerializeField] private LeaderboardUI _leaderboard;
	[SerializeField] private GameObject _leaderboardLoginBtn;
	[SerializeField] private GameObject _leaderboardShowFreindsBtn;

	[SerializeField] private Button _sendGiftButton;

	[SerializeField] private GameObject _coinsForLogin;

	[SerializeField] private Toggle _sortAllTogle;
	[SerializeField] private Toggle _sortFriendsTogle;

	private FBServerController _fbServerController;
	private FBHelper _fbHelper;


	private ConnectState _connectState;

	private string _giftFreindId;

	/// <summary>
	/// Each looked-up component must be in the scene, since a null result throws on the first
	/// subscription.
	/// </summary>
	private void Awake()
	{
		_fbServerController = FindObjectOfType<FBServerController>();
		_fbServerController.Connected += Connected;
		_fbServerController.Error += Error;


		_fbHelper = FindObjectOfType<FBHelper>();
		_fbHelper.InitComplete += OnInitComplete;
		_fbHelper.LogOutSuccess += FbHelperOnLogOutSuccess;


		_fbServerController.FriendsLeaderboardRecived += LeaderboardRecived;
		// The friends and the global leaderboard both fill the same list, so whichever arrives
		// last is shown.
		_fbServerController.LeaderboardRecived += LeaderboardRecived;


		FindObjectOfType<ScreensManager>().ScreenChanged += OnScreenChanged;
	}

	private void OnScreenChanged(ScreensManager.Screen newScreen)
	{
		if (newScreen == ScreensManager.Screen.Lobby)
		{
			// On entering the lobby, Status becomes 1 when logged out and 2 when logged in, set
			// once the animator is ready.
			StartCoroutine(WaitAndSetAnimatorState(_fbLoginBtnAnimator, "Status",
				_fbHelper.IsLoggedIn == false ? 1 : 2));
		}
	}

	private IEnumerator WaitAndSetAnimatorState(Animator animator, string stateName, int value)
	{
		// Polls at each frame end until the animator is initialized, then sets the integer once.
		while (animator.isInitialized == false)
		{
			yield return new WaitForEndOfFrame();
		}

		animator.SetInteger(stateName, value);
	}

	/// <summary>
	/// Returns the panel to its logged-out look: the block closed, login Status 1, the gift badge
	/// hidden, the login coins and login button shown, and the All tab selected.
	/// </summary>
	private void FbHelperOnLogOutSuccess()
	{
		CloseMainBlock();
		_fbLoginBtnAnimator.SetInteger("Status", 1);
		_connectState = ConnectState.NotConnected;
		_giftsCountText.transform.parent.gameObject.SetActive(false);
		_coinsForLogin.SetActive(true);

		_leaderboardLoginBtn.SetActive(true);
		_leaderboardShowFreindsBtn.SetActive(false);

		_sortAllTogle.isOn = true;
	}


	/// <summary>
	/// The initialized flag is not read. Status follows only IsLoggedIn, and the state resets to
	/// NotConnected until Connected fires.
	/// </summary>
	private void OnInitComplete(bool initialized)
	{
		_fbLoginBtnAnimator.SetInteger("Status", _fbHelper.IsLoggedIn == false ? 1 : 2);
		_connectState = ConnectState.NotConnected;
		_coinsForLogin.SetActive(true);
	}

	private void Error(string message)
	{
		_connectState = ConnectState.Error;
		_fbLoginBtnAnimator.SetInteger("Status", 1);
		_giftsCountText.transform.parent.gameObject.SetActive(false);
		_coinsForLogin.SetActive(true);
	}

	private void Connected()
	{
		_connectState = ConnectState.Connected;
		_fbLoginBtnAnimator.SetInteger("Status", 2);
		UpdateGiftsCounter();

		_leaderboardLoginBtn.SetActive(false);
		_leaderboardShowFreindsBtn.SetActive(true);
		_coinsForLogin.SetActive(false);
	}

	/// <summary>
	/// The badge, which is the parent of the count text, shows only with at least one gift. A null
	/// array hides it.
	/// </summary>
	public void UpdateGiftsCounter()
	{
		if (_fbServerController.GiftsForRecive == null)
		{
			_giftsCountText.transform.parent.gameObject.SetActive(false);
			return;
		}

		_giftsCountText.transform.parent.gameObject.SetActive(_fbServerController.GiftsForRecive.Length > 0);
		_giftsCountText.text = _fbServerController.GiftsForRecive.Length.ToString();
	}

	/// <summary>
	/// Shows a countdown until nextGiftTime while any popup is open, and re-enables the send button once
	/// it is reached.
	/// </summary>
	private IEnumerator UpdateSendGiftBtnTimer(System.DateTime nextGiftTime)
	{
		_giftsInfoText.text = string.Empty;
		string giftTime = string.Empty;
		string nextGiftText = "Next gift to this friend will be available";

		// Waits a quarter second after ShowSendGift asks for the popup before HasOpenedPopup is
		// first checked.
		yield return new WaitForSeconds(0.25f);
		// If all popups close before the time is reached, the loop ends with the button still
		// disabled until the next ShowSendGift resets it.
		while (PopupManager.Instance.HasOpenedPopup)
		{
			var t = nextGiftTime - System.DateTime.Now;
			// An hour or more, days included, uses the long format. Example: 1h05m09s shows
			// "01:05:09", 1d0h00m09s shows "24:00:09", 4m09s shows "04:09".
			if (t.TotalHours >= 1)
			{
				giftTime = nextGiftText + " in " + string.Format("{0:00}:{1:00}:{2:00}", (int) t.TotalHours,
					           t.Minutes, t.Seconds);
			}
			else
			{
				giftTime = nextGiftText + " in " + string.Format("{1:00}:{2:00}", (int) t.TotalHours,
					           t.Minutes, t.Seconds);
			}

			_giftsInfoText.text = giftTime;
			if (t <= System.TimeSpan.Zero)
			{
				_giftsInfoText.text = string.Empty;
				_sendGiftButton.interactable = true;
				yield break;
			}

			yield return new WaitForSeconds(1.0f);
		}
	}

	public void OnLoginBtnPressed()
	{
		if (_fbLoginBtnAnimator.GetInteger("Status") == 1)
		{
			CloseMainBlock();
			FindObjectOfType<FBHelper>().FacebookLogin();
		}
	}

	public void OnLeaderboardBtn()
	{
		PopupManager.Instance.ShowFacebookLeaderboard();
	}

	/// <summary>
	/// Runs only when the All toggle is on. The login and friends buttons follow IsLoggedIn, then
	/// the global leaderboard is requested.
	/// </summary>
	public void SwitchLeaderboardTab()
	{
		if (_sortAllTogle.isOn == false)
		{
			return;
		}

		_leaderboardLoginBtn.SetActive(_fbHelper.IsLoggedIn == false);
		_leaderboardShowFreindsBtn.SetActive(_fbHelper.IsLoggedIn);

		_fbServerController.GetLeaderboard();
	}

	public void SwitchFriendsLeaderboardTab()
	{
		if (_sortFriendsTogle.isOn == false)
		{
			return;
		}

		_fbServerController.GetFriendsLeaderboard();
	}

	private void LeaderboardRecived(Assets.Scripts.Network.Protocol.FBs.LeaderboardUser[] leaderboardUsers)
	{
		_leaderboard.FillData(leaderboardUsers);
	}

	/// <summary>
	/// The popup is deactivated one second later, after the slots' close states.
	/// DisableLeaderboardPopup is called by name, so renaming it breaks this call.
	/// </summary>
	public void CloseLeaderboard()
	{
		_leaderboard.Close();
		PopupManager.Instance.CloseById("UIPopupID", null);
		Invoke("DisableLeaderboardPopup", 1.0f);
	}

	/// <summary>
	/// Deactivates the leaderboard popup once its close has played.
	/// </summary>
	private void DisableLeaderboardPopup()
	{
		_leaderboard.GetComponentInParent<AnimationPopup>().gameObject.SetActive(false);
	}

	/// <summary>
	/// Toggles the main block between 0 and the friends state 1: from 1 it goes to 0, and from 0 or
	/// 2 it goes to 1.
	/// </summary>
	public void OnOpenFriendsBtn()
	{
		if (_mainBlockAnimator.GetInteger("State") == 1)
		{
			_mainBlockAnimator.SetInteger("State", 0);
		}
		else
		{
			_mainBlockAnimator.SetInteger("State", 1);
		}

		if (_mainBlockAnimator.GetInteger("State") == 1)
		{
			// Friends block states are 1 for not connected, 2 for error, 3 for connected with no
			// friends and 4 for connected with friends. Connected with a null Friends sets no
			// state, so the previous one stays.
			if (_connectState == ConnectState.Connected && _fbHelper.Friends != null &&
			    _fbHelper.Friends.Count == 0)
			{
				_friendsBlockAnimator.SetInteger("State", 3);
			}

			if (_connectState == ConnectState.Connected && _fbHelper.Friends != null &&
			    _fbHelper.Friends.Count > 0)
			{
				_friendsBlockAnimator.SetInteger("State", 4);
				_friendsBlockAnimator.GetComponent<FriendsUI>().FillData(_fbHelper.Friends);
			}

			if (_connectState == ConnectState.Error)
			{
				_friendsBlockAnimator.SetInteger("State", 2);
			}

			if (_connectState == ConnectState.NotConnected)
			{
				_friendsBlockAnimator.SetInteger("State", 1);
			}
		}
		else
		{
			_friendsBlockAnimator.SetInteger("State", 0);
		}
	}

	/// <summary>
	/// Works like the friends toggle but uses state 2 and the same block state numbers, with gifts
	/// in place of friends. The slots are rebuilt each time the block opens with gifts.
	/// </summary>
	public void OnOpenGiftsBtn()
	{
		if (_mainBlockAnimator.GetInteger("State") == 2)
		{
			_mainBlockAnimator.SetInteger("State", 0);
		}
		else
		{
			_mainBlockAnimator.SetInteger("State", 2);
		}

		if (_mainBlockAnimator.GetInteger("State") == 2)
		{
			UpdateGiftsCounter();

			if (_connectState == ConnectState.Connected && _fbServerController.GiftsForRecive != null &&
			    _fbServerController.GiftsForRecive.Length == 0)
			{
				_giftsBlockAnimator.SetInteger("State", 3);
			}

			if (_connectState == ConnectState.Connected && _fbServerController.GiftsForRecive != null &&
			    _fbServerController.GiftsForRecive.Length > 0)
			{
				_giftsBlockAnimator.SetInteger("State", 4);
				_giftsBlockAnimator.GetComponent<GiftsUI>().FillData(_fbServerController.GiftsForRecive);
			}

			if (_connectState == ConnectState.Error)
			{
				_giftsBlockAnimator.SetInteger("State", 2);
			}

			if (_connectState == ConnectState.NotConnected)
			{
				_giftsBlockAnimator.SetInteger("State", 1);
			}
		}
		else
		{
			_giftsBlockAnimator.SetInteger("State", 0);
		}
	}

	public void CloseMainBlock()
	{
		_mainBlockAnimator.SetInteger("State", 0);
	}

	public void SendInvite()
	{
		_fbServerController.SendInvite();
	}

	/// <summary>
	/// _giftFreindId comes from the last ShowSendGift and is cleared by CloseSendGift, so this must
	/// follow ShowSendGift.
	/// </summary>
	public void SendGift()
	{
		_fbServerController.SendGift(_giftFreindId);
		CloseSendGift();
	}

	/// <summary>
	/// The button starts enabled and is disabled only when SendFriendsDelay has an entry for this
	/// friend. The countdown then enables it once the stored time is reached.
	/// </summary>
	public void ShowSendGift(string id)
	{
		_giftFreindId = id;
		PopupManager.Instance.ShowFacebookSendGift();
		_giftsInfoText.text = string.Empty;
		_sendGiftButton.interactable = true;

		if (_fbServerController.SendFriendsDelay != null &&
		    _fbServerController.SendFriendsDelay.ContainsKey(_giftFreindId))
		{
			_sendGiftButton.interactable = false;
			System.DateTime nextGiftTime = _fbServerController.SendFriendsDelay[_giftFreindId];
			StartCoroutine(UpdateSendGiftBtnTimer(nextGiftTime));
		}
	}

	public void CloseSendGift()
	{
		_giftFreindId = string.Empty;
		// Refreshes the count text but not the badge visibility, and a null gift array shows 0.
		_giftsCountText.text = _fbServerController.GiftsForRecive != null
			? _fbServerController.GiftsForRecive.Length.ToString()
			: "0";
		PopupManager.Instance.CloseById("UIPopupID", null);
	}

	public void UpdateBonusCoins()
	{
		_coinsForLogin.GetComponentInChildren<TextMeshProUGUI>().text = "Login\n";
	}

	private enum ConnectState
	{
		Connected,
		NotConnected,
		Error
	}
}
