// Stand-in for the Chartboost ads SDK (rewarded videos only). The stand-in ad network has no video
// unless a test sets Chartboost.StandInHasVideo; its events are raised synchronously.
// CBLevelType, CBClickError and CBStatusBarBehavior live in src/ChartboostSDK/CBEnums.cs.
using System;

namespace ChartboostSDK
{
    public sealed class CBLocation
    {
        private readonly string _name;

        private CBLocation(string name)
        {
            _name = name;
        }

        public static readonly CBLocation Default = new CBLocation("Default");

        public override string ToString()
        {
            return _name;
        }
    }

    public enum CBImpressionError
    {
        Internal,
        InternetUnavailable,
        NetworkFailure,
        NoAdFound,
        VideoUnAvailable
    }

    public static class Chartboost
    {
        /// <summary>
        /// Whether the stand-in network has a rewarded video ready; showing one uses it up.
        /// </summary>
        public static bool StandInHasVideo;

        /// <summary>
        /// The reward passed to didCompleteRewardedVideo.
        /// </summary>
        public static int StandInReward;

        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        private static bool _autoCacheAds;

        public static void setAutoCacheAds(bool autoCacheAds)
        {
            _autoCacheAds = autoCacheAds;
            UnityEngine.Debug.Log("[Chartboost] setAutoCacheAds " + _autoCacheAds);
        }

        public static bool hasRewardedVideo(CBLocation location)
        {
            return StandInHasVideo;
        }

        /// <summary>
        /// Raises didCacheRewardedVideo when a video is there, else didFailToLoadRewardedVideo
        /// with NoAdFound.
        /// </summary>
        public static void cacheRewardedVideo(CBLocation location)
        {
            if (StandInHasVideo)
            {
                UnityEngine.Debug.Log("[Chartboost] cacheRewardedVideo " + location + ": cached");
                var handler = didCacheRewardedVideo;
                if (handler != null) handler(location);
            }
            else
            {
                UnityEngine.Debug.Log("[Chartboost] cacheRewardedVideo " + location + ": " + CBImpressionError.NoAdFound);
                RaiseFail(location, CBImpressionError.NoAdFound);
            }
        }

        /// <summary>
        /// Plays the video there is (using it up) and raises didCompleteRewardedVideo with
        /// StandInReward; without one, raises didFailToLoadRewardedVideo with NoAdFound.
        /// </summary>
        public static void showRewardedVideo(CBLocation location)
        {
            if (StandInHasVideo)
            {
                StandInHasVideo = false;
                UnityEngine.Debug.Log("[Chartboost] showRewardedVideo " + location + ": completed, reward " + StandInReward);
                var handler = didCompleteRewardedVideo;
                if (handler != null) handler(location, StandInReward);
            }
            else
            {
                UnityEngine.Debug.Log("[Chartboost] showRewardedVideo " + location + ": " + CBImpressionError.NoAdFound);
                RaiseFail(location, CBImpressionError.NoAdFound);
            }
        }

        private static void RaiseFail(CBLocation location, CBImpressionError error)
        {
            var handler = didFailToLoadRewardedVideo;
            if (handler != null) handler(location, error);
        }
    }
}
