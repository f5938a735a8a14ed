/*
 * Backs the settings panel: a sound toggle saved to PlayerPrefs, a push toggle kept in step with
 * the OneSignal subscription, and a Facebook toggle whose on state means logged out, along with
 * rate, contact and clear-cache buttons. The rate, contact and sound handlers each log one Unity
 * Analytics event and one Google Analytics event, with a Lobby or In-Game prefix taken from the
 * current screen. The Facebook toggle stays disabled until FBHelper reports init, and its listener
 * is detached whenever code sets isOn, so the change does not start a login or logout.
 */
using System;
using System.Collections;
using System.IO;
using Assets.Scripts.Components;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour
{
    [SerializeField] private Toggle _soundToogle;
    [SerializeField] private Toggle _pushToogle;
    [SerializeField] private Toggle _fbToogle;
    private Assets.Scripts.UI.SoundsForUI _cachedSoundsForUi;

    private void Start()
    {
        if (_cachedSoundsForUi == null) _cachedSoundsForUi = FindObjectOfType<Assets.Scripts.UI.SoundsForUI>();

        _soundToogle.isOn = SharedData.MusicAndSoundEnable;
        // An inactive push toggle is left unsynced, and OneSignalInit is not looked up at all.
        if (_pushToogle.isActiveAndEnabled) _pushToogle.isOn = FindObjectOfType<OneSignalInit>().Enabled;
        if (_fbToogle.isActiveAndEnabled)
        {
            // Any listeners set in the inspector are dropped; OnInitComplete attaches the only
            // handler.
            _fbToogle.onValueChanged.RemoveAllListeners();
            _fbToogle.enabled = false;
            FindObjectOfType<FBHelper>().InitComplete += OnInitComplete;
            FindObjectOfType<FBHelper>().LogInFailed += OnLogInFailed;
            FindObjectOfType<FBHelper>().LogInSuccess += OnLogInSuccess;
        }
    }

    private void OnInitComplete(bool initialized)
    {
        _fbToogle.enabled = true;
        // The toggle is inverted, so on means logged out.
        _fbToogle.isOn = !FindObjectOfType<FBHelper>().IsLoggedIn;
        _fbToogle.onValueChanged.AddListener(OnFacebookToogle);
    }

    private void OnLogInSuccess()
    {
        // Once logged in, the toggle is turned off with its listener detached so the change does
        // not trigger a logout.
        if (!_fbToogle.isOn) return;
        _fbToogle.onValueChanged.RemoveAllListeners();
        _fbToogle.isOn = false;
        _fbToogle.onValueChanged.AddListener(OnFacebookToogle);
    }

    private void OnLogInFailed(string error)
    {
        // Turns the toggle back on after a failed login, again with the listener detached.
        if (_fbToogle.isOn) return;
        _fbToogle.onValueChanged.RemoveAllListeners();
        _fbToogle.isOn = true;
        _fbToogle.onValueChanged.AddListener(OnFacebookToogle);
    }

    private void OnFacebookToogle(bool isOn)
    {
        // Turning the toggle off starts a login through FacebookStatusUI, and turning it on logs
        // out.
        if (!isOn)
            FindObjectOfType<FacebookStatusUI>().OnLoginBtnPressed();
        else
            FindObjectOfType<FBHelper>().FacebooLogout();
    }

    public void RateUs()
    {
        if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
        {
            Analytics.CustomEvent("Lobby.Settings_RateUsBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Lobby.").SetEventAction("Settings_RateUsBtnPressed"));
        }
        else
        {
            Analytics.CustomEvent("In-Game.Settings_RateUsBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("In-Game.").SetEventAction("Settings_RateUsBtnPressed"));
        }
        // Records the rating through RateUs before opening the store page.
        FindObjectOfType<RateUs>().Rate();
        Application.OpenURL(
            "market://details?id=com.torbetro.crystalslots3");
    }

    public void Feedback()
    {
        if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
        {
            Analytics.CustomEvent("Lobby.Settings_ContactUsBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Lobby.").SetEventAction("Settings_ContactUsBtnPressed"));
        }
        else
        {
            Analytics.CustomEvent("In-Game.Settings_ContactUsBtnPressed");
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("In-Game.").SetEventAction("Settings_ContactUsBtnPressed"));
        }
        SendEmail();
    }

    public void OnSoundToogle()
    {
        // Returns when the toggle already matches the stored setting, so saving, music changes and
        // analytics run only on a real change.
        if (SharedData.MusicAndSoundEnable == _soundToogle.isOn) return;
        SharedData.MusicAndSoundEnable = _soundToogle.isOn;
        // Saved with bool.ToString, giving "True" or "False".
        PlayerPrefs.SetString("MusicAndSoundEnable", SharedData.MusicAndSoundEnable.ToString());
        PlayerPrefs.Save();

        if (SharedData.MusicAndSoundEnable)
        {
            _cachedSoundsForUi.PlayThemeMusic(null);
        }
        else
        {
            _cachedSoundsForUi.StopThemeMusic();
        }
        string stateName = SharedData.MusicAndSoundEnable ? "Enabled" : "Disabled";
        if (FindObjectOfType<ScreensManager>().CurrentScreen == ScreensManager.Screen.Lobby)
        {
            Analytics.CustomEvent("Lobby.Settings_Sound" + stateName);
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Lobby.").SetEventAction("Settings_Sound" + stateName));
        }
        else
        {
            Analytics.CustomEvent("In-Game.Settings_Sound" + stateName);
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("In-Game.").SetEventAction("Settings_Sound" + stateName));
        }
    }

    public void OnPushToogle()
    {
        OneSignalInit oneSignal = FindObjectOfType<OneSignalInit>();
        // Acts only when the toggle and the subscription disagree, so repeated calls do nothing.
        if (_pushToogle.isOn && !oneSignal.Enabled)
            oneSignal.SubscrideForPushes();
        if (!_pushToogle.isOn && oneSignal.Enabled)
            oneSignal.UnSubscrideForPushes();
    }

    private void SendEmail()
    {
        string email = "support@slots-studio.example";
        string subject = string.Empty;
        // The device note and user name are escaped before use, but the trailing line break is
        // added afterwards and goes into the link unescaped.
        var body = EscapeURL("### Please do not delete the string below so we can identify your device and help you with your question. ###\n" +
            "My ID is: " + SharedData.UserName) + "\r\n";
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }


    private string EscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    public void ClearCache()
    {
        // Only files directly inside Packs are deleted, which leaves the folder empty for the
        // non-recursive Directory.Delete.
        var dirPath = Application.persistentDataPath + "/Packs/";
        if (Directory.Exists(dirPath))
        {
            var files = Directory.GetFiles(dirPath);
            foreach (string file in files)
            {
                File.Delete(file);
            }
            Directory.Delete(dirPath);
        }
        // This also removes every other saved preference, including the sound setting.
        PlayerPrefs.DeleteAll();
        StartCoroutine(WaitAndClose());
    }

    private IEnumerator WaitAndClose()
    {
        // Waits two seconds before quitting.
        yield return new WaitForSeconds(2f);
        Application.Quit();
    }
}
