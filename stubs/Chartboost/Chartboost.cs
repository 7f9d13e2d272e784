// Stand-in for the Chartboost SDK (ChartboostSDK), for running the game's scripts off-engine.
// There is no ad network here: caching fails unless a test's own call makes ads available.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
    public enum CBImpressionError { NoAdFound }

    public class CBLocation
    {
        readonly string name;

        CBLocation(string name)
        {
            this.name = name;
        }

        public static readonly CBLocation MainMenu = new CBLocation("Main Menu");

        public static CBLocation locationFromName(string name)
        {
            return new CBLocation(name);
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static class Chartboost
    {
        public static event Action<CBLocation> didCacheInterstitial;
        public static event Action<CBLocation> didCloseInterstitial;
        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<CBLocation> didDisplayInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
        public static event Action<CBLocation> didClickRewardedVideo;

        static bool interstitialsAvailable, videosAvailable, videoWatchedToEnd = true;
        static readonly HashSet<string> cachedInterstitials = new HashSet<string>();
        static readonly HashSet<string> cachedVideos = new HashSet<string>();

        public static void cacheInterstitial(CBLocation location)
        {
            if (interstitialsAvailable)
            {
                cachedInterstitials.Add(location.ToString());
                didCacheInterstitial?.Invoke(location);
            }
            else
                didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound);
        }

        // A cached interstitial is displayed, then the player closes it.
        public static void showInterstitial(CBLocation location)
        {
            if (!cachedInterstitials.Remove(location.ToString()))
                return;
            didDisplayInterstitial?.Invoke(location);
            didDismissInterstitial?.Invoke(location);
            didCloseInterstitial?.Invoke(location);
        }

        public static void cacheRewardedVideo(CBLocation location)
        {
            if (videosAvailable)
            {
                cachedVideos.Add(location.ToString());
                didCacheRewardedVideo?.Invoke(location);
            }
            else
                didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound);
        }

        // A cached video plays; completion (if watched to the end) comes before the dismiss.
        public static void showRewardedVideo(CBLocation location)
        {
            if (!cachedVideos.Remove(location.ToString()))
                return;
            if (videoWatchedToEnd)
                didCompleteRewardedVideo?.Invoke(location, 0);
            didDismissRewardedVideo?.Invoke(location);
        }

        // Test-only: lets later cache calls succeed (or fail), says whether a shown video is
        // watched to the end, and drops anything cached.
        public static void SetTestAds(bool interstitials, bool rewardedVideos, bool watchedToEnd = true)
        {
            interstitialsAvailable = interstitials;
            videosAvailable = rewardedVideos;
            videoWatchedToEnd = watchedToEnd;
            cachedInterstitials.Clear();
            cachedVideos.Clear();
        }
    }
}
