// Stand-in for the Chartboost SDK (ChartboostSDK), an ad service that can't be had here: the
// members that ChartboostManager calls. It counts as initialized from the start, as the real SDK
// starts from its own settings, so didInitialize never comes; an ad shown ends on the next frame,
// or fails to load there when the host is offline.
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation();
    }

    public enum CBImpressionError
    {
        InternetUnavailable
    }

    public static class Chartboost
    {
#pragma warning disable CS0067 // Declared for ChartboostManager; the stand-in has no cause to raise it.
        public static event Action<bool> didInitialize;
#pragma warning restore CS0067
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation> didDismissInterstitial;

        public static void setAutoCacheAds(bool autoCacheAds)
        {
        }

        public static void restrictDataCollection(bool shouldRestrict)
        {
        }

        public static bool isInitialized() => true;

        public static void showInterstitial(CBLocation location) => Engine.NextFrame(() =>
        {
            if (Engine.Offline)
            {
                Engine.Raise(didFailToLoadInterstitial, handler => handler(location, CBImpressionError.InternetUnavailable));
            }
            else
            {
                Engine.Raise(didDismissInterstitial, handler => handler(location));
            }
        });

        /// <summary>
        /// A video watched to its end completes, then is dismissed.
        /// </summary>
        public static void showRewardedVideo(CBLocation location) => Engine.NextFrame(() =>
        {
            if (Engine.Offline)
            {
                Engine.Raise(didFailToLoadRewardedVideo, handler => handler(location, CBImpressionError.InternetUnavailable));
                return;
            }

            if (!Engine.ClosesRewardedVideosEarly)
            {
                Engine.Raise(didCompleteRewardedVideo, handler => handler(location, 10));
            }

            Engine.Raise(didDismissRewardedVideo, handler => handler(location));
        });
    }
}
