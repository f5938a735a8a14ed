/*
 * Level-up popup that shows the ad reward multiplier on its watch-ads button and, when
 * SharedData.NewTheme is set, that theme's icon. After the base open, WaitAdsBtn waits until the
 * button is active and its Animator is initialized. It then either disables the button when level
 * ads are off, or a second later enables and animates it according to rewarded video availability.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Skin;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Popup
{
    public class LevelUpPopup : AnimationPopup
    {
        [SerializeField]
        private Image _newThemeIcon;
        [SerializeField]
        private Animator _watchAdsBtn;
        [SerializeField]
        private TMPro.TextMeshProUGUI _showAdsBtnText;

        public override void Open()
        {
            _showAdsBtnText.text = $"x{SharedData.AdsConfiguration.newLevelMultiplier}";
            base.Open();
            // Started after base.Open, because a coroutine can't start on an inactive object.
            StartCoroutine(WaitAdsBtn());

            if (!string.IsNullOrEmpty(SharedData.NewTheme))
            {
                // Picks the icon entry whose ThemeId equals the new theme.
                var icon = SharedData.ThemeIcons.Find(i => i.ThemeId.Equals(SharedData.NewTheme));
                _newThemeIcon.sprite = icon.Icon;
            }
        }
        private IEnumerator WaitAdsBtn()
        {
            // Interactability is set at once from current availability, before the button is ready
            // to animate.
            _watchAdsBtn.gameObject.GetComponent<Button>().interactable = FindObjectOfType<RewardedVideoController>().IsAvaibleForMults;

            // Polls each frame so that SetBool below reaches an active, initialized Animator.
            while (!_watchAdsBtn.gameObject.activeInHierarchy || !_watchAdsBtn.isInitialized)
            {
                yield return new WaitForEndOfFrame();
            }

            if (!SharedData.AdsConfiguration.enableLevelAds)
            {
                _watchAdsBtn.gameObject.GetComponent<Button>().interactable = false;
                _watchAdsBtn.SetBool("IsActive", false);
                yield break;
            }

            // The button shows its active state one second after it appears, using ad availability
            // read at that moment for both its look and its interactability.
            yield return new WaitForSeconds(1);
            bool avaible = FindObjectOfType<RewardedVideoController>().IsAvaibleForMults;
            _watchAdsBtn.gameObject.GetComponent<Button>().interactable = avaible;
            _watchAdsBtn.SetBool("IsActive", avaible);
        }
    }
}
