using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The game's wrapper around the Facebook SDK: sign-in, friends, avatars and invites.
/// </summary>
public class FBHelper : MonoBehaviour
{
    public event Action<bool> InitComplete = delegate { };
    public event Action LogInSuccess = delegate { };
    public event Action<string> LogInFailed = delegate { };
    public event Action LogOutSuccess = delegate { };
    public event Action<string> FetchAppLinkComplete = delegate { };
    public event Action<string> InviteComplete = delegate { };
    public event Action<string> InviteFailed = delegate { };

    public string Token { get; private set; }

    public bool IsLoggedIn { get; private set; }

    /// <summary>
    /// Friend id to name; null until the first list arrives after a login.
    /// </summary>
    public Dictionary<string, string> Friends { get; private set; }

    /// <summary>
    /// The SDK starts once the lobby has loaded: a restored login and an app link prize both reach
    /// the server and show texts that come with the startup data.
    /// </summary>
    private IEnumerator Start()
    {
        var screensManager = FindObjectOfType<ScreensManager>();
        while (screensManager.IsLoading)
        {
            yield return null;
        }
        FB.Init(OnInitComplete);
    }

    private void OnInitComplete()
    {
        InitComplete(true);
        if (FB.IsLoggedIn)
        {
            OnLoggedIn();
        }
        FB.GetAppLink(OnAppLink);
    }

    private void OnAppLink(IAppLinkResult result)
    {
        FetchAppLinkComplete(result.Url);
    }

    public void FacebookLogin()
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, OnLogIn);
    }

    private void OnLogIn(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            OnLoggedIn();
            return;
        }
        LogInFailed(result.Cancelled ? "Login cancelled" : result.Error);
    }

    private void OnLoggedIn()
    {
        Token = AccessToken.CurrentAccessToken.TokenString;
        IsLoggedIn = true;
        LogInSuccess();
    }

    public void FacebooLogout()
    {
        FB.LogOut();
        Token = null;
        IsLoggedIn = false;
        Friends = null;
        LogOutSuccess();
    }

    public void GetFriends()
    {
        FB.API("me/friends?fields=id,name", HttpMethod.GET, OnFriends);
    }

    private void OnFriends(IGraphResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.LogError("[FBHelper] GetFriends: " + result.Error);
            return;
        }
        var friends = new Dictionary<string, string>();
        foreach (Dictionary<string, object> friend in (List<object>) result.ResultDictionary["data"])
        {
            friends[(string) friend["id"]] = (string) friend["name"];
        }
        Friends = friends;
    }

    /// <summary>
    /// Always calls back: with the picture, or with null when it cannot be had.
    /// </summary>
    public void GetAvatar(string userId, Action<Texture2D> callback)
    {
        FB.API(userId + "/picture?type=square&width=128&height=128", HttpMethod.GET, result => callback(result.Texture));
    }

    public void Invite(Uri appLinkUrl, Uri previewImageUrl)
    {
        FB.Mobile.AppInvite(appLinkUrl, previewImageUrl, OnInvite);
    }

    private void OnInvite(IAppInviteResult result)
    {
        if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
        {
            InviteFailed(result.Cancelled ? "Invite cancelled" : result.Error);
            return;
        }
        InviteComplete(result.RawResult);
    }
}
