/*
 * Tracks whether a rewarded video can be shown, using the Chartboost SDK and a cooldown saved in
 * PlayerPrefs under "LastRewardedVideoIn" as DateTime ticks, where "0" means no cooldown.
 * OnAppDataRecived must be called first: it subscribes to the SDK callbacks and starts a coroutine
 * that polls every 5 seconds, either caching an ad or re-checking availability. IsAvaibleForMults
 * follows only whether an ad is cached. IsAvaible also requires AdsConfiguration.showAdDelay
 * seconds to have passed since the last completed view. Because polling repeats the check,
 * OnRewardedVideoAvaible can be raised more than once while an ad stays available.
 */
using System;
using System.Collections;
using ChartboostSDK;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class RewardedVideoController : MonoBehaviour
    {
        public event Action OnRewardedVideoAvaible;
        public event Action OnRewardedVideoUnAvaible;

        private bool _cooldownInProcess;
        private int _cooldownCount;
        private bool _chartBoostAdsAvaible;
        public bool IsAvaible { get; private set; }
        public bool IsAvaibleForMults { get; private set; }
       
        private void Awake()
        {
            IsAvaibleForMults = false;
            IsAvaible = false;
        }

        public void OnAppDataRecived()
        {
            Chartboost.didCacheRewardedVideo += ChartboostOnDidCacheRewardedVideo;
            Chartboost.didCompleteRewardedVideo += ChartboostOnDidCompleteRewardedVideo;
            Chartboost.didFailToLoadRewardedVideo += ChartboostOnDidFailToLoadRewardedVideo;
            Chartboost.setAutoCacheAds(true);
            StartCoroutine(CheckAdsAvaible());
        }

        private void ChartboostOnDidFailToLoadRewardedVideo(CBLocation cbLocation, CBImpressionError cbImpressionError)
        {
            IsAvaibleForMults = false;
            IsAvaible = false;
            if (OnRewardedVideoUnAvaible != null)
                OnRewardedVideoUnAvaible.Invoke();
        }

        private void ChartboostOnDidCacheRewardedVideo(CBLocation cbLocation)
        {
            // The default location is checked no matter which location the callback reports.
            _chartBoostAdsAvaible = Chartboost.hasRewardedVideo(CBLocation.Default);
            IsAvaibleForMults = _chartBoostAdsAvaible;
            // A missing key reads as "0", so a first launch has no cooldown.
            var lastRewardedVideoIn = PlayerPrefs.GetString("LastRewardedVideoIn", "0");
            long lastRewardedVideoInLong = 0;
            // An unparseable stored value leaves IsAvaible as it was.
            if (long.TryParse(lastRewardedVideoIn, out lastRewardedVideoInLong))
            {
                if (lastRewardedVideoInLong == 0)
                {
                    IsAvaible = _chartBoostAdsAvaible;
                    if (OnRewardedVideoAvaible != null && IsAvaible)
                        OnRewardedVideoAvaible.Invoke();
                    return;
                }

                // The stored value is ticks, so this rebuilds the local time of the last completed
                // view or of the last quit during a cooldown.
                var lastRewardedVideoInDate = new DateTime(lastRewardedVideoInLong);
                var lastRewardedVideoInDiff = DateTime.Now - lastRewardedVideoInDate;
                // Until the ads settings are loaded, the else branch is taken and the cooldown
                // waits for them.
                if (SharedData.AdsConfiguration != null
                    && lastRewardedVideoInDiff.TotalSeconds > SharedData.AdsConfiguration.showAdDelay)
                {
                    IsAvaible = _chartBoostAdsAvaible;
                    if (OnRewardedVideoAvaible != null && IsAvaible)
                        OnRewardedVideoAvaible.Invoke();
                }
                else
                {
                    IsAvaible = false;
                    // Passes the elapsed seconds so the wait covers only the remainder. With a
                    // delay of 300 and 120 s elapsed, it waits 180 s. Without the ads settings yet,
                    // the cooldown waits for them.
                    StartCoroutine(WaitCooldown((int)lastRewardedVideoInDiff.TotalSeconds));
                }
            }
        }

        private void ChartboostOnDidCompleteRewardedVideo(CBLocation cbLocation, int reward)
        {
            
            Debug.Log("[RewardedVideoController] Finished");
            // Stamping the completion time makes the cooldown survive an app restart.
            PlayerPrefs.SetString("LastRewardedVideoIn", DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
            IsAvaible = false;
            IsAvaibleForMults = Chartboost.hasRewardedVideo(CBLocation.Default);
            if (OnRewardedVideoUnAvaible != null)
                OnRewardedVideoUnAvaible.Invoke();
            
            // The flag is cleared so the new cooldown is not dropped by the guard in WaitCooldown;
            // the running one sees a changed counter when it wakes and exits.
            _cooldownInProcess = false;
            StartCoroutine(WaitCooldown());
        }

        private IEnumerator WaitCooldown(int minusSec = 0)
        {
            // Only one cooldown runs at a time, and later starts are dropped; a completed view
            // starts a new one, which replaces the running one.
            if (_cooldownInProcess) yield break;
            _cooldownInProcess = true;
            // Each start takes a new token, so only the newest cooldown may finish.
            var cooldown = ++_cooldownCount;
            while (SharedData.AdsConfiguration == null)
                yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(SharedData.AdsConfiguration.showAdDelay - minusSec);
            // A superseded cooldown exits without resetting the stamp or raising events.
            if (cooldown != _cooldownCount) yield break;
            
            // Resetting the stamp lets a later cache callback, even after a restart, treat the ad
            // as available at once.
            PlayerPrefs.SetString("LastRewardedVideoIn", "0");
            PlayerPrefs.Save();
            
            _cooldownInProcess = false;
            IsAvaible = _chartBoostAdsAvaible;
            if (OnRewardedVideoAvaible != null && IsAvaible)
                OnRewardedVideoAvaible.Invoke();
        }

        private IEnumerator CheckAdsAvaible()
        {
            // The loop ends once the component is disabled, and only another OnAppDataRecived call
            // restarts it.
            while (isActiveAndEnabled)
            {
                _chartBoostAdsAvaible = Chartboost.hasRewardedVideo(CBLocation.Default);
                IsAvaibleForMults = _chartBoostAdsAvaible;
                if (_chartBoostAdsAvaible)
                {
                    // During a cooldown the availability check is skipped, so IsAvaible stays
                    // false until the cooldown ends.
                    if (!_cooldownInProcess)
                        ChartboostOnDidCacheRewardedVideo(CBLocation.Default);
                }
                else
                {
                    
                    Chartboost.cacheRewardedVideo(CBLocation.Default);
                }
                yield return new WaitForSeconds(5);
            }
        }

        private void OnApplicationQuit()
        {
            // The stamp is moved to the quit time, so after a restart the remaining wait is
            // counted from the quit, not from the completed view.
            if (_cooldownInProcess)
            {
                PlayerPrefs.SetString("LastRewardedVideoIn", DateTime.Now.Ticks.ToString());
            }
        }

       
    }
}
