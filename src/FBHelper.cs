using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's wrapper around the Facebook SDK: sign-in, friends, avatars and invites.
/// </summary>
public class FBHelper : MonoBehaviour
{
    public event Action<bool> InitComplete;
    public event Action LogInSuccess;
    public event Action<string> LogInFailed;
    public event Action LogOutSuccess;
    public event Action<string> FetchAppLinkComplete;
    public event Action<string> InviteComplete;
    public event Action<string> InviteFailed;

    public string Token { get; private set; }

    public bool IsLoggedIn { get; private set; }

    public Dictionary<string, string> Friends { get; private set; }

    public void FacebookLogin()
    {
    }

    public void FacebooLogout()
    {
    }

    public void GetFriends()
    {
    }

    public void GetAvatar(string userId, Action<Texture2D> callback)
    {
        callback(new Texture2D(50, 50));
    }

    public void Invite(Uri appLinkUrl, Uri previewImageUrl)
    {
    }
}
