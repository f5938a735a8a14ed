/*
 * Holds the mini-game's hint text field and lets callers replace its contents.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Components.MiniGames.UI
{
    public class BaseMiniGameUI : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _infoText;

        public void InitInfoText(string txt)
        {
            _infoText.text = txt;
        }
    }
}
