using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network.Protocol.FBs;
using Assets.Scripts.UI.Popup;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Components
{
    public class FBServerController : MonoBehaviour
    {
        private FBHelper _fbHelper;

        private string _lastFriendId;

        public event Action Connected = delegate { };
        public event Action<string> Error = delegate { };
        public event Action<LeaderboardUser[]> FriendsLeaderboardRecived = delegate { };
        public event Action<LeaderboardUser[]> LeaderboardRecived = delegate { };

        public ReceivedGift[] GiftsForRecive { get; private set; }

        public Dictionary<string, DateTime> SendFriendsDelay { get; private set; }

        private void Awake()
        {
            _fbHelper = FindObjectOfType<FBHelper>();
            _fbHelper.LogInSuccess += FbHelperOnLogInSuccess;
            _fbHelper.LogInFailed += FbHelperOnLogInFailed;
            _fbHelper.FetchAppLinkComplete += OnFetchAppLinkComplete;
            _fbHelper.InviteComplete += FbHelperOnInviteComplete;
            _fbHelper.InviteFailed += FbHelperOnInviteFailed;
        }

        private void FbHelperOnInviteFailed(string error)
        {
            Debug.LogError("FbHelperOnInviteFailed " + error);
        }

        private void FbHelperOnInviteComplete(string rawResult)
        {
        }

        private void OnFetchAppLinkComplete(string url)
        {
            Debug.Log("OnFetchAppLinkComplete: " + url);
            if (url != null && url.Equals("richslots://start?from=fb"))
            {
                WebRequestManager.Instance.Send<BaseRequest, InvitePrizeContent>(Commands.EnquireInvitePrize,
                    new BaseRequest(), InvitePrizeRespone);
            }
        }

        private void InvitePrizeRespone(InvitePrizeContent invitePrizeContent)
        {
            if (!invitePrizeContent.alreadyUsed)
            {
                PopupManager.Instance.ShowMessagePopup(SharedData.UITexts["FB_InviteThanks"]
                    .Replace("%COINS%", LocaleHelper.ToCoins(invitePrizeContent.bonus)));
                FindObjectOfType<PlayerInfoUi>().GetBalanceAndExp();
            }
        }

        private void FbHelperOnLogInFailed(string error)
        {
            Error(error);
        }

        private void FbHelperOnLogInSuccess()
        {
            var request = new SocialAccountRequest();
            request.token = _fbHelper.Token;
            WebRequestManager.Instance.Send<SocialAccountRequest, LoginFacebookRespone>(Commands.GetSocialAccount, request,
                LoginFacebookRespone);
#if !UNITY_EDITOR
            Analytics.CustomEvent("FBConnect.Successfull");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("FBConnect")
                .SetEventAction("Successfull"));		
#endif
        }

        private void LoginFacebookRespone(LoginFacebookRespone loginFacebookRespone)
        {
            if (!loginFacebookRespone.prize.alreadyUsed)
            {
                PopupManager.Instance.ShowMessagePopup(SharedData.UITexts["FB_LoginBonus"]
                    .Replace("%COINS%", LocaleHelper.ToCoins(loginFacebookRespone.prize.bonus)));
                FindObjectOfType<PlayerInfoUi>().GetBalanceAndExp();
            }
            if (loginFacebookRespone.account == null)
            {
               Debug.LogError("LoginFacebookRespone account is null!");
                return;
            }
            GiftsForRecive = loginFacebookRespone.account.receivedGifts;
            SharedData.FBUserId = loginFacebookRespone.account.userId;
            _fbHelper.GetFriends();

            if (SendFriendsDelay == null)
            {
                SendFriendsDelay = new Dictionary<string, DateTime>(10);
            }
            if (loginFacebookRespone.account.giftCooldowns != null)
            {
                foreach (var cooldown in loginFacebookRespone.account.giftCooldowns )
                {
                    if (cooldown.timeTillReady != 0)
                    {
                        if (!SendFriendsDelay.ContainsKey(cooldown.userId))
                        {
                            SendFriendsDelay.Add(cooldown.userId, DateTime.Now + TimeSpan.FromMilliseconds(cooldown.timeTillReady));
                        }
                        else
                        {
                            SendFriendsDelay[cooldown.userId] = DateTime.Now + TimeSpan.FromMilliseconds(cooldown.timeTillReady);
                        }
                    }
                }
            }
            StartCoroutine(UpdateSendGiftForFirend());
            Connected();
        }

        public void SendGift(string id)
        {
            _lastFriendId = id;
            var sendGiftRequest = new SendGiftRequest();
            sendGiftRequest.userId = SharedData.FBUserId;
            sendGiftRequest.friendId = id;
            WebRequestManager.Instance.Send<SendGiftRequest, SendGiftsResponse>(Commands.SendGift, sendGiftRequest, SendGiftsResponse);
        }

        public void ReciveGift(string giftId)
        {
#if !UNITY_EDITOR
            Analytics.CustomEvent("GiftsBtn.pressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("GiftsBtn")
                .SetEventAction("pressed"));
#endif
            var useGiftsRequest = new UseGiftsRequest();
            useGiftsRequest.userName = SharedData.UserName;
            useGiftsRequest.userId = SharedData.FBUserId;
            useGiftsRequest.giftIds = new []{ giftId };
            WebRequestManager.Instance.Send<UseGiftsRequest, UseGiftsResponse>(Commands.UseGifts, useGiftsRequest, UseGiftsResponse);
        }

        private void UseGiftsResponse(UseGiftsResponse useGiftsResponse)
        {
            if (useGiftsResponse == null)
            {
                return;
            }
            GetBalance();
            GiftsForRecive = useGiftsResponse.remainReceivedGifts;
#if !UNITY_EDITOR
            Analytics.CustomEvent("Gift.received");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("Gift")
                .SetEventAction("received"));
#endif
            FindObjectOfType<FacebookStatusUI>().UpdateGiftsCounter();
        }

        private void GetBalance()
        {
            WebRequestManager.Instance.Send<BaseRequest, BalanceAndExpResponse>(Commands.GetPlayerBalance, new BaseRequest(), BalanceResponeCallback);
        }

        private void BalanceResponeCallback(BalanceAndExpResponse balanceRespone)
        {
            FindObjectOfType<PlayerInfoUi>().SetBalanceTxtWhithEffects(balanceRespone.balance);
        }

        private void SendGiftsResponse(SendGiftsResponse sendGiftsResponse)
        {
            if (sendGiftsResponse.result == null)
            {
                PopupManager.Instance.ShowErrorPopup("SendGiftsResponse result is null!");
                return;
            }
            if (string.IsNullOrEmpty(sendGiftsResponse.result.status))
            {
                PopupManager.Instance.ShowErrorPopup("SendGiftsResponse result.status is null!");
                return;
            }

            if (sendGiftsResponse.result.timeTillReady != 0 && !String.IsNullOrEmpty(_lastFriendId))
            {
                lock (SendFriendsDelay)
                {
                    if (!SendFriendsDelay.ContainsKey(_lastFriendId))
                    {
                        SendFriendsDelay.Add(_lastFriendId, DateTime.Now + TimeSpan.FromMilliseconds(sendGiftsResponse.result.timeTillReady));
                    }
                    else
                    {
                        SendFriendsDelay[_lastFriendId] = DateTime.Now + TimeSpan.FromMilliseconds(sendGiftsResponse.result.timeTillReady);
                    }
                }
            }
            if (sendGiftsResponse.result.status.Equals("complete"))
            {
                PopupManager.Instance.ShowMessagePopup(SharedData.UITexts["FB_GiftSendSuccessfully"]);
            }
            else
            {
                PopupManager.Instance.ShowErrorPopup(SharedData.UITexts["FB_GiftSendFail"]);
            }
        }

        public void SendInvite()
        {
#if !UNITY_EDITOR
            Analytics.CustomEvent("InviteFriendsBtn.pressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("SendInvite")
                .SetEventAction("pressed"));
#endif
            _fbHelper.Invite(new Uri("https://fb.me/APP_LINK_ID"), null);
        }

        public void GetFriendsLeaderboard()
        {
            if (String.IsNullOrEmpty(SharedData.FBUserId))
            {
                Debug.LogException(new Exception("GetLeaderboard _fbUserId is null!"));
                return;
            }
            if (String.IsNullOrEmpty(_fbHelper.Token))
            {
                Debug.LogException(new Exception("GetLeaderboard _fbHelper.Token is null!"));
                return;
            }
#if !UNITY_EDITOR
            Analytics.CustomEvent("LeaderboardBtn.pressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("LeaderboardBtn")
                .SetEventAction("pressed"));
#endif
            var leaderboardRequest = new LeaderboardRequest();
            leaderboardRequest.userId = SharedData.FBUserId;
            leaderboardRequest.token = _fbHelper.Token;
            leaderboardRequest.mode = "friends";

            WebRequestManager.Instance.Send<LeaderboardRequest, GetLeaderboardRespone>(Commands.GetLeaderboard, leaderboardRequest, LeaderboardRespone);
        }

        public void GetLeaderboard()
        {
            var leaderboardRequest = new LeaderboardRequest();
            leaderboardRequest.mode = "all";

            WebRequestManager.Instance.Send<LeaderboardRequest, GetLeaderboardRespone>(Commands.GetLeaderboard, leaderboardRequest, AllLeaderboardRespone);
        }

        public void SetFacebookUserScore()
        {
            if (String.IsNullOrEmpty(SharedData.FBUserId))
            {
                return;
            }
            if (String.IsNullOrEmpty(_fbHelper.Token))
            {
                Debug.LogException(new Exception("GetLeaderboard _fbHelper.Token is null!"));
                return;
            }
            var request = new BaseFacebookRequest();
            request.userId = SharedData.FBUserId;
            request.token = _fbHelper.Token;
            WebRequestManager.Instance.Send<BaseFacebookRequest>(Commands.SetFacebookUserScore, request);
        }

        private void LeaderboardRespone(GetLeaderboardRespone getLeaderboardRespone)
        {
            FriendsLeaderboardRecived(getLeaderboardRespone.leaderboard);
        }

        private void AllLeaderboardRespone(GetLeaderboardRespone getLeaderboardRespone)
        {
            LeaderboardRecived(getLeaderboardRespone.leaderboard);
        }

        public void UpdateGiftsInfo()
        {
            if (String.IsNullOrEmpty(SharedData.FBUserId))
            {
                return;
            }
            var request = new BaseFacebookRequest();
            request.userId = SharedData.FBUserId;
            request.token = _fbHelper.Token;
            WebRequestManager.Instance.Send<BaseFacebookRequest, GetReceivedGiftsRespone>(Commands.GetGiftsInfo, request, ReceivedGiftsRespone);
        }

        private void ReceivedGiftsRespone(GetReceivedGiftsRespone data)
        {
            GiftsForRecive = data.receivedGifts;
            FindObjectOfType<FacebookStatusUI>().UpdateGiftsCounter();
        }

        private IEnumerator UpdateSendGiftForFirend()
        {
            yield return new WaitForSeconds(1);
            while (isActiveAndEnabled)
            {
                try
                {
                    foreach (var key in new List<string>(SendFriendsDelay.Keys))
                    {
                        var delay = SendFriendsDelay[key] - DateTime.Now;
                        if (delay <= TimeSpan.Zero)
                        {
                            SendFriendsDelay.Remove(key);
                        }
                    }
                }
                catch (InvalidOperationException)
                {

                }
                yield return new WaitForSeconds(1);
            }
        }
    }
}
