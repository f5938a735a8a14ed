/*
 * Checks network reachability at start and on demand, and drives a no-connection popup with a
 * retry button. Check counts local-area and carrier-data reachability as possibly online and opens
 * the popup otherwise. Repeat disables the button, waits three seconds and checks again. On
 * success it either reloads player info through the lobby or switches an open slots screen back to
 * the lobby, then closes the popup; on failure it re-enables the button.
 */
using Assets.Scripts.UI.Popup;
using UnityEngine;
using UnityEngine.UI;

public class CheckInternetConnection : MonoBehaviour
{
    [SerializeField] private AnimationPopup _noInternetPopup;
    [SerializeField] private Button _repeatBtn;

    private const bool allowCarrierDataNetwork = true;

    public void Start()
    {
        Check("8.8.8.8");
    }

    /// <summary>
    /// Checks the network reachability and shows the popup if it is not available
    /// </summary>
    public bool Check(string pingAddress)
    {
        var internetPossiblyAvailable = false;
        switch (Application.internetReachability)
        {
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                internetPossiblyAvailable = true;
                break;
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                // Carrier data counts as online only while this constant is true, and it is fixed
                // to true here.
                internetPossiblyAvailable = allowCarrierDataNetwork;
                break;
            default:
                internetPossiblyAvailable = false;
                break;
        }
        if (!internetPossiblyAvailable)
        {
            InternetIsNotAvailable();
        }

        return internetPossiblyAvailable;
    }

    void InternetIsNotAvailable()
    {
        _repeatBtn.interactable = true;
        // Uses the server-supplied text when UI texts have been loaded and contain the key,
        // otherwise a built-in English message.
        _noInternetPopup.Init(SharedData.UITexts != null && SharedData.UITexts.ContainsKey("ERR_NoInternet") ?
            SharedData.UITexts["ERR_NoInternet"] :
            "No Internet connection. Please check your settings and restart the game", false);
        _noInternetPopup.Open();
    }

    public void Repeat()
    {
        // Disabled during the wait so further taps cannot start overlapping retries; WaitAndRepeat
        // re-enables it if the check still fails.
        _repeatBtn.interactable = false;
        StartCoroutine(WaitAndRepeat());
    }

    private System.Collections.IEnumerator WaitAndRepeat()
    {
        yield return new WaitForSeconds(3f);
        if (Check("8.8.8.8"))
        {
            // The lobby case restarts the startup request chain; the slots case only changes
            // screen.
            if (GameObject.FindObjectOfType<LobbyEmu>() != null)
            {
                GameObject.FindObjectOfType<LobbyEmu>().GetPlayerInfo();
            }
            else if (GameObject.FindObjectOfType<Assets.Scripts.UI.SlotsUI.SlotsUI>() != null)
            {
                GameObject.FindObjectOfType<ScreensManager>().SwitchToLobby();
            }

            _noInternetPopup.Close(true);
        }
        else
        {
            _repeatBtn.interactable = true;
        }
    }
}
