// Stand-in for the Prime31 AdMob plugin (Prime31 AdMob combo), for running the game's scripts off-engine.
// There is no ad network here: no ad is received unless a test's own call makes ads available.
using System;

namespace Prime31
{
    public enum AdMobBanner { SmartBanner }

    public enum AdMobLocation { TopCenter }

    public static class AdMob
    {
        public static event Action receivedAdEvent;
        public static event Action<string> failedToReceiveAdEvent;
        public static event Action rewardBasedAdReceivedEvent;
        public static event Action<string> rewardBasedAdFailedEvent;
        public static event Action<string, float> rewardBasedAdRewardedUserEvent;

        const string NoFill = "No fill";
        static bool bannersAvailable, interstitialsAvailable, rewardBasedAvailable;
        static bool interstitialLoaded, rewardBasedLoaded;

        // Test-readable: whether a banner is on screen (created and not destroyed).
        public static bool isBannerShown { get; private set; }

        public static void createBanner(string iosAdUnitId, string androidAdUnitId, AdMobBanner type, AdMobLocation placement)
        {
            isBannerShown = true;
            if (bannersAvailable)
                receivedAdEvent?.Invoke();
            else
                failedToReceiveAdEvent?.Invoke(NoFill);
        }

        public static void destroyBanner()
        {
            isBannerShown = false;
        }

        public static void requestInterstitial(string androidInterstitialUnitId, string iosInterstitialUnitId)
        {
            interstitialLoaded = interstitialsAvailable;
        }

        public static bool isInterstitialReady()
        {
            return interstitialLoaded;
        }

        public static void displayInterstitial()
        {
            interstitialLoaded = false;
        }

        public static void requestRewardBasedAd(string iOSadUnitId, string androidAdUnitId)
        {
            rewardBasedLoaded = rewardBasedAvailable;
            if (rewardBasedLoaded)
                rewardBasedAdReceivedEvent?.Invoke();
            else
                rewardBasedAdFailedEvent?.Invoke(NoFill);
        }

        // A loaded video plays to its end and rewards the user.
        public static void showRewardBasedAd()
        {
            if (!rewardBasedLoaded)
                return;
            rewardBasedLoaded = false;
            rewardBasedAdRewardedUserEvent?.Invoke("reward", 1f);
        }

        // Test-only: lets later requests receive ads (or not) and drops anything loaded or shown.
        public static void SetTestAds(bool banners, bool interstitials, bool rewardBased)
        {
            bannersAvailable = banners;
            interstitialsAvailable = interstitials;
            rewardBasedAvailable = rewardBased;
            interstitialLoaded = rewardBasedLoaded = isBannerShown = false;
        }
    }
}
