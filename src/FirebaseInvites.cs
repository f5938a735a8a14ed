/*
 * Connects Firebase Invites to the game server in both directions. To send, it asks the server for
 * a prize token, builds an invite that carries it in the deep link and the referral parameters,
 * and reports success with a popup on the main thread. For incoming invites, the handlers attached
 * in Start convert the invitation and take a token from the deep link. The token is sent to the
 * server once a user name is known and loading has finished, followed by a prize popup and a
 * balance refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Invites;
using UnityEngine;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.UI.Popup;

public class FirebaseInvites : MonoBehaviour
{
	void Start()
	{
		Firebase.Invites.FirebaseInvites.InviteReceived += OnInviteReceived;
		Firebase.Invites.FirebaseInvites.InviteNotReceived += OnInviteNotReceived;
		Firebase.Invites.FirebaseInvites.ErrorReceived += OnErrorReceived;
	}

	/// <summary>
	/// Builds no invite itself; ResponeCallback does that once the server returns a token.
	/// </summary>
	public void SendInvite()
	{
		WebRequestManager.Instance.Send<BaseRequest,FirebaseInvitePrizeContent> (Commands.SetFirebaseInvitePrize, new BaseRequest(), ResponeCallback);
	}

	void ResponeCallback(FirebaseInvitePrizeContent firebaseInvitePrizeContent)
	{
		Invite invite = new Invite()
		{
			TitleText = SharedData.UITexts["InviteTitle"],
			MessageText = SharedData.UITexts["InviteMsg"],
			CallToActionText = SharedData.UITexts["InviteCallToAction"],
			DeepLinkUrl = new Uri("https://invites.example/link&token=" + firebaseInvitePrizeContent.token)
		};
		// The same token goes into both the link and the referral parameters.
		invite.ReferralParameters.Add("token", firebaseInvitePrizeContent.token);
		// HandleSentInvite opens a popup, so it is scheduled back on the Unity main thread.
		Firebase.Invites.FirebaseInvites.SendInviteAsync(invite).ContinueWith(HandleSentInvite, TaskScheduler.FromCurrentSynchronizationContext());
	}

	void HandleSentInvite(Task<SendInviteResult> sendTask)
	{
		if (sendTask.IsCanceled)
		{
			Debug.Log("[FirebaseInvites] Invitation canceled.");
		}
		else if (sendTask.IsFaulted)
		{
			Debug.Log("[FirebaseInvites] Invitation encountered an error:");
			Debug.Log(sendTask.Exception.ToString());
		}
		else if (sendTask.IsCompleted)
		{
			// InvitationIds is copied into a list only to count it.
			int invitesSent = new List<string>(sendTask.Result.InvitationIds).Count;
			Debug.Log("[FirebaseInvites] SendInvite: " + invitesSent + " invites sent successfully.");
			foreach (string id in sendTask.Result.InvitationIds)
			{
				Debug.Log("[FirebaseInvites] SendInvite: Invite code: " + id);
			}
			// One success popup for all the invitations, and none when nothing was sent.
			if (invitesSent > 0)
				PopupManager.Instance.ShowMessagePopup(SharedData.UITexts["InviteSendSuccessfully"]);
		}
	}

	void OnInviteReceived(object sender, InviteReceivedEventArgs e)
	{
		// Conversion runs only for a non-empty invitation ID. Its continuation only logs and has
		// no scheduler, so it may run off the main thread.
		if (e.InvitationId != string.Empty)
		{
			Debug.Log("[FirebaseInvites] Invite received: Invitation ID: " + e.InvitationId);
			Firebase.Invites.FirebaseInvites.ConvertInvitationAsync(e.InvitationId).ContinueWith((convertTask) => {
				if (convertTask.IsCanceled)
				{
					Debug.Log("[FirebaseInvites] Conversion canceled.");
				}
				else if (convertTask.IsFaulted)
				{
					Debug.Log("[FirebaseInvites] Conversion encountered an error:");
					Debug.Log(convertTask.Exception.ToString());
				}
				else if (convertTask.IsCompleted)
				{
					Debug.Log("[FirebaseInvites] Conversion completed successfully!");
				}
			});
		}
		if (e.DeepLink.ToString().Contains("="))
		{
			// Takes the whole text after the first '=', so a token may itself hold '=' (base64
			// padding). A link with no '=' carries no token.
			string receivedToken = e.DeepLink.ToString().Split(new char[]{'='}, 2)[1];
            Debug.Log("Invite received: Deep Link is " + e.DeepLink + " Token " + receivedToken);
			// Redeeming waits in a coroutine, because SendToken needs a user name that may not
			// exist yet at launch.
			StartCoroutine(SendToken(receivedToken));
		}
	}

	/// <summary>
	/// Waits in half-second steps for a user name, then for loading to finish, then one more
	/// second. For example, with the name ready at once and loading ending after 2 seconds, the
	/// request goes out about 3 seconds after the link arrives.
	/// </summary>
	IEnumerator SendToken(string token)
	{
		var screensManager = FindObjectOfType<ScreensManager> ();
		while (string.IsNullOrEmpty(SharedData.UserName))
		{
			yield return new WaitForSeconds (0.5f);
		}
		while (screensManager.IsLoading)
		{
			yield return new WaitForSeconds (0.5f);
		}
		yield return new WaitForSeconds (1f);
		var request = new UseFirebaseInviteRequest();
		request.token = token;
		WebRequestManager.Instance.Send<UseFirebaseInviteRequest,UseFirebaseInvitePrize>(Commands.UseFirebaseInvitePrize, request, UseFirebaseCallback);
	}

	/// <summary>
	/// Replaces %COINS% in the localized text with the formatted prize, then fetches the balance so
	/// the player panel can show the new amount with effects.
	/// </summary>
	void UseFirebaseCallback(UseFirebaseInvitePrize useFirebaseInvitePrize)
	{
		PopupManager.Instance.ShowMessagePopup(SharedData.UITexts["InviteRecivedSuccessfully"].Replace("%COINS%",LocaleHelper.ToCoins(useFirebaseInvitePrize.prize)));
		WebRequestManager.Instance.Send<BaseRequest,BalanceAndExpResponse>(Commands.GetPlayerBalance, new BaseRequest (), BalanceResponseCallback);

	}

	void BalanceResponseCallback(BalanceAndExpResponse balanceResponse)
	{
		FindObjectOfType<PlayerInfoUi> ().SetBalanceTxtWhithEffects (balanceResponse.balance);
	}


	void OnInviteNotReceived(object sender, EventArgs e)
	{
		Debug.Log("No Invite or Deep Link received on start up");
	}

	/// <summary>
	/// Logs the error and also shows it under the localized error text.
	/// </summary>
	void OnErrorReceived(object sender, InviteErrorReceivedEventArgs e)
	{
		Debug.LogError("Error occurred received the invite: " + e.ErrorMessage);
		PopupManager.Instance.ShowMessagePopup(SharedData.UITexts["InviteError"] + "\n" + e.ErrorMessage);
	}
}
