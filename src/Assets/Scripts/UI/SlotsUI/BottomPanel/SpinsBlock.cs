/*
 * Sets the spin button's text, the stop-all-reels button and the auto-spin counter from slot
 * machine states and from free-spin start and end. While auto or free spins are flagged, SpinIsEnd
 * and SpinIsRun updates are ignored, and only the Spins state clears both flags. The animator's
 * ButtonState is set to 1 when free spins start and to 0 when they end or the block is enabled.
 * Subscriptions made in OnEnable are removed in OnDisable.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.BarSpinning;
using TMPro;
using UnityEngine;


namespace Assets.Scripts.UI.SlotsUI.BottomPanel
{
    public class SpinsBlock : MonoBehaviour
    {
        [SerializeField]
        Animator _spinsModeAnimator;
        [SerializeField]
        TextMeshProUGUI _SpinBtnTxt;
        [SerializeField]
        TextMeshProUGUI _SpinBtnHoldTxt;
        [SerializeField]
        GameObject _stopAllReelsBtn;
        [SerializeField]
        GameObject _autoSpinsCounter;

        bool _autoSpins;
        bool _freeSpins;

        void OnEnable()
        {
            _spinsModeAnimator.SetInteger("ButtonState", 0);
            _stopAllReelsBtn.SetActive(true);
            _SpinBtnTxt.gameObject.SetActive(true);

            FindObjectOfType<FreeSpinsRunner>().OnComplete += OnFreeSpinsComplete;
            FindObjectOfType<FreeSpinsRunner>().OnStarted  += OnFreeSpinsStatred;
        }

        void OnDisable()
        {
            _autoSpinsCounter.SetActive(false);

            // When no FreeSpinsRunner is found, unsubscribing is skipped, since the lookup would
            // yield null.
            if (FindObjectOfType<FreeSpinsRunner>() == null)
            {
                return;
            }

            FindObjectOfType<FreeSpinsRunner>().OnComplete -= OnFreeSpinsComplete;
            FindObjectOfType<FreeSpinsRunner>().OnStarted -= OnFreeSpinsStatred;
        }

        void OnFreeSpinsComplete()
        {
            _stopAllReelsBtn.SetActive(true);
            _spinsModeAnimator.SetInteger("ButtonState", 0);
        }

        void OnFreeSpinsStatred()
        {
            _stopAllReelsBtn.SetActive(false);
            _spinsModeAnimator.SetInteger("ButtonState", 1);
        }

        public void SwitchText(SlotMachineState state)
        {
            switch (state)
            {
                // Clears both round flags first so that the recursive SpinIsEnd call is not
                // blocked and restores the idle Spin layout.
                case SlotMachineState.Spins:
                    _autoSpins = false;
                    _freeSpins = false;
                    SwitchText(SlotMachineState.SpinIsEnd);
                    break;
                case SlotMachineState.SpinIsEnd:
                    if (_autoSpins || _freeSpins)
                    {
                        return;
                    }

                    _SpinBtnTxt.gameObject.SetActive(true);
                    _autoSpinsCounter.SetActive(false);
                    _SpinBtnTxt.text = "Spin";
                    _SpinBtnHoldTxt.text = "HOLD FOR AUTOSPINS";
                    _stopAllReelsBtn.SetActive(true);
                    break;
                case SlotMachineState.AutoSpins:
                    _autoSpins = true;
                    _SpinBtnTxt.gameObject.SetActive(false);
                    _stopAllReelsBtn.SetActive(false);
                    _autoSpinsCounter.SetActive(true);
                    _SpinBtnTxt.text = "Spin";
                    _SpinBtnHoldTxt.text = "HOLD FOR AUTOSPINS";
                    break;
                // Only the flag is set here; the free-spin button visuals come from
                // OnFreeSpinsStatred through the runner's event.
                case SlotMachineState.FreeSpins:
                    _freeSpins = true;
                    break;
                // During a single spin the button reads "Stop" / "All" and the stop-all-reels
                // button is shown.
                case SlotMachineState.SpinIsRun:
                    if (_autoSpins || _freeSpins)
                    {
                        return;
                    }

                    _stopAllReelsBtn.SetActive(true);
                    _SpinBtnTxt.text = "Stop";
                    _SpinBtnHoldTxt.text = "All";
                    break;
            }
        }
    }
}
