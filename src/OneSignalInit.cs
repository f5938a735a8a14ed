/*
 * Manages push opt-in with OneSignal and keeps the choice in the PlayerPrefs key Pushes. The
 * default 0 subscribes automatically once loading ends and a user name exists, 1 initializes the
 * SDK at each start, and 2 does neither. Subscribing initializes the SDK, registers the push
 * player id with the server and stores 1; unsubscribing stores 2 and tells the server. A
 * notification opened with uiAction showBuyCoins opens the coin shop after loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;

public class OneSignalInit : MonoBehaviour
{
	public bool Enabled
	{
		// False only for the stored value 2.
		get{ return PlayerPrefs.GetInt ("Pushes", 0) != 2; }
	}

	void Start ()
	{
		// Any value other than 0 or 1, such as 2, leaves the SDK uninitialized.
		var pushes = PlayerPrefs.GetInt ("Pushes", 0);
		if (pushes == 0)
		{
			StartCoroutine (WaitAndSubscrideForPushes());
			return;
		}
		else if(pushes == 1)
		{
			Init ();

		}
	}

	public void SubscrideForPushes()
	{
		Init ();
		// The server learns the player id only through this callback, which is requested here and
		// not on the start path for value 1.
		OneSignal.IdsAvailable (IdsAvailableDelegate);

		PlayerPrefs.SetInt ("Pushes", 1);
	}

	void Init()
	{
		OneSignal.StartInit ("ONESIGNAL_APP_ID", null)
			.HandleNotificationOpened (InNotificationOpenedDelegate)
			.InFocusDisplaying (OneSignal.OSInFocusDisplayOption.Notification)
			.EndInit ();
	}

	void IdsAvailableDelegate (string playerId, string pushToken)
	{
		Debug.Log ("[OneSignalInit] IdsAvailableDelegate");
		Debug.Log ("For user " + SharedData.UserName + " playerId is " + playerId);
		var request = new RegisterPushUserRequest ();
		request.pushPlayerId = playerId;
		WebRequestManager.Instance.Send<RegisterPushUserRequest> (Commands.RegisterPushUser, request);

	}

	/// <summary>
	/// Records 2 so that later starts skip Init, and unregisters on the server; the SDK itself is
	/// not called here.
	/// </summary>
	public void UnSubscrideForPushes()
	{
		PlayerPrefs.SetInt ("Pushes", 2);
		WebRequestManager.Instance.Send<BaseRequest> (Commands.UnregisterPushUser, new BaseRequest ());
	}

	/// <summary>
	/// Acts only on Opened actions whose additional data holds uiAction. The inner breaks leave the
	/// outer switch, so each check that fails ends handling.
	/// </summary>
	void InNotificationOpenedDelegate(OSNotificationOpenedResult result)
	{
		if (result.action != null)
		{
			switch (result.action.type)
			{
				case OSNotificationAction.ActionType.Opened:
					{
						if (result.notification != null)
						{
							if (result.notification.payload.additionalData == null)
							{
								Debug.LogError ("[OneSignalInit] NotificationOpened: Additional Data is null");
								break;
							}
							if (!result.notification.payload.additionalData.ContainsKey ("uiAction"))
							{
								Debug.LogError ("[OneSignalInit] NotificationOpened: Additional Data is not contains uiAction");
								break;
							}

							// Tracked before the action is looked up, so every open with a
							// uiAction counts, even one this switch ignores.
							AppsFlyer.trackRichEvent("Lobby.OpenAppOnPush", new Dictionary<string, string>());

							string uiActionName = result.notification.payload.additionalData ["uiAction"] as string;
							switch (uiActionName)
							{
								case "showBuyCoins":
									{
										StartCoroutine (WaitLoading());
										break;
									}
							}
						}
						break;
					}
			}
		}
		else
		{
			Debug.LogError ("[OneSignalInit] NotificationOpened but no action");
		}
	}

	/// <summary>
	/// Polls each second until loading ends, then waits one more second before opening the shop
	/// popup.
	/// </summary>
	IEnumerator WaitLoading()
	{
		var screensManager = FindObjectOfType<ScreensManager> ();
		while (screensManager.IsLoading)
		{
			yield return new WaitForSeconds (1f);
		}
		yield return new WaitForSeconds (1f);
		Assets.Scripts.UI.Popup.PopupManager.Instance.ShowBuyCoinsPopup();
	}

	IEnumerator WaitAndSubscrideForPushes()
	{
		var screensManager = FindObjectOfType<ScreensManager> ();
		while (screensManager.IsLoading || string.IsNullOrEmpty (SharedData.UserName))
		{
			yield return new WaitForSeconds (1f);
		}
		SubscrideForPushes ();
	}
}
