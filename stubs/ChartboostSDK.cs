// Stand-in for the Chartboost SDK (ChartboostSDK), an ad service that can't be had here: the
// members that ChartboostManager calls. It counts as initialized from the start, as the real SDK
// starts from its own settings, so didInitialize never comes; an ad shown ends on the next frame.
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
    }

    public static class Chartboost
    {
#pragma warning disable CS0067 // Declared for ChartboostManager; the stand-in has no cause to raise them.
        public static event Action<bool> didInitialize;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
#pragma warning restore CS0067
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didCloseInterstitial;

        public static void setAutoCacheAds(bool autoCacheAds)
        {
        }

        public static void restrictDataCollection(bool shouldRestrict)
        {
        }

        public static bool isInitialized() => true;

        public static void showInterstitial(CBLocation location) =>
            Engine.NextFrame(() => Engine.Raise(didCloseInterstitial, handler => handler(location)));

        public static void showRewardedVideo(CBLocation location) =>
            Engine.NextFrame(() => Engine.Raise(didCompleteRewardedVideo, handler => handler(location, 10)));
    }
}
