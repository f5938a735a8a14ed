using static Assets.Scripts.Network.Protocol.SpinResult;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Components.MiniGames.UI
{
    /// <summary>
    /// A single combo slot: its text plus a row of toggles that are checked one by one.
    /// </summary>
    public class ToogleGroup : MonoBehaviour
    {
        /// <summary>
        /// The public Indx is the lookup key for Match3UI. The private _checkedCount counts how
        /// many toggles have been checked.
        /// </summary>
        public int Indx;

        [SerializeField]
        private Toggle[] _toogles;
        [SerializeField]
        private TextMeshProUGUI _slotText;

        private int _checkedCount;

        public void SetupSlot(MiniGameResultType wintype, float count)
        {
            // A count of -1 means only the prize type is shown, with no amount.
            if (count == -1f)
                _slotText.text = wintype.ToString();
            else
            {
                _slotText.text = LocaleHelper.ToCoinsShort(count) + " " + wintype;
            }
        }

        public void CheckNext()
        {
            // Once every toggle is on, further calls do nothing.
            if (_checkedCount >= _toogles.Length)
                return;

            _toogles[_checkedCount].isOn = true;
            _checkedCount++;
        }
    }
}
