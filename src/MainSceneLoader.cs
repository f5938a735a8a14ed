/*
 * Waits two seconds, then loads scene index 1 asynchronously and eases the loading bar toward half
 * the load progress, so this step fills at most half the bar, where LobbyEmu starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainSceneLoader : MonoBehaviour
{
    [SerializeField] private Image _loadingProgress;
    IEnumerator Start()
    {
        yield return new WaitForSeconds(2f);
        var loadLevel = SceneManager.LoadSceneAsync(1);

        while (!loadLevel.isDone)
        {
            var targetFill = loadLevel.progress / 2f;
            _loadingProgress.fillAmount = Mathf.SmoothStep(_loadingProgress.fillAmount, targetFill, 0.1f);
            yield return new WaitForEndOfFrame();
        }
    }
}
