/*
 * Shows one pay table symbol, as a sprite or as a Spine skeleton, next to its payout text. Each
 * Init overload sets its visual if that field is assigned, then writes the count and win columns
 * from the symbol's sequences. Disable empties that text, clears the sprite and hides the skeleton
 * so a later Init can refill them. Whenever the object is enabled with a skeleton assigned, a
 * coroutine waits for the skeleton's animation state and loops the Idle clip.
 */
using Assets.Scripts.Network.Protocol;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class PayTableSymbol : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Spine.Unity.SkeletonGraphic _spineIcon;

        [SerializeField]
        private GameObject _payoutLine;

        public void Init(Sprite icon, PayTableSymbolData payTableSymbol)
        {
            if (_icon != null)
            {
                _icon.sprite = icon;
                _icon.enabled = true;
            }
            FillData(payTableSymbol);
        }

        public void Init(Spine.Unity.SkeletonDataAsset spineData, PayTableSymbolData payTableSymbol)
        {
            if (_spineIcon != null)
            {
                _spineIcon.skeletonDataAsset = spineData;
                _spineIcon.enabled = true;
            }
            FillData(payTableSymbol);
        }

        private IEnumerator WaitStateAndPlayAnim(string animClipname, bool loop)
        {
            // AnimationState can still be null right after enable, so this polls once per frame
            // end until it exists; calling SetAnimation earlier would hit a null state.
            while (_spineIcon.AnimationState == null)
            {
                yield return new WaitForEndOfFrame();
            }
            _spineIcon.AnimationState.SetAnimation(0, animClipname, loop);
        }

        private void FillData(PayTableSymbolData payTableSymbol)
        {
            string lengthString = string.Empty;
            string multiplierString = string.Empty;
            // Builds both columns in step, one entry per line; lengths 3, 4, 5 with multipliers
            // 10, 20, 50 give 3, 4 and 5 on separate lines and - 10, - 20 and - 50 on separate
            // lines. No sequences leaves both texts empty.
            for (int i = 0; i < payTableSymbol.sequences.Length; i++)
            {
                if (i > 0)
                {
                    lengthString += "\n" + payTableSymbol.sequences[i].length;
                    multiplierString += "\n- " + payTableSymbol.sequences[i].multiplier;
                }
                else
                {
                    lengthString = payTableSymbol.sequences[i].length.ToString();
                    multiplierString = "- " + payTableSymbol.sequences[i].multiplier;
                }
            }
            // The text fields are found by the child names Count and Win, so renaming them in the
            // prefab breaks both this and Disable.
            _payoutLine.transform.Find("Count").GetComponent<TextMeshProUGUI>().text = lengthString;
            _payoutLine.transform.Find("Win").GetComponent<TextMeshProUGUI>().text = multiplierString;
        }

        public void Disable()
        {
            _payoutLine.transform.Find("Count").GetComponent<TextMeshProUGUI>().text = string.Empty;
            _payoutLine.transform.Find("Win").GetComponent<TextMeshProUGUI>().text = string.Empty;
            if (_icon != null)
            {
                _icon.sprite = null;
            }
            if (_spineIcon != null)
            {
                // Hides the skeleton and keeps the reference, so a later Init can show it again.
                _spineIcon.enabled = false;
            }
        }

        private void OnEnable()
        {
            if (_spineIcon != null)
            {
                StartCoroutine(WaitStateAndPlayAnim("Idle", true));
            }
        }
    }
}
