// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api), an ad service that can't be had
// here: the members that AdMobManager calls. A load ends on the next frame, and fails when the ad
// unit ID is empty or the host is offline; a shown ad opens at once and ends on the next frame.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary>
        /// Does nothing in this stub, unlike the Google Mobile Ads SDK, which starts the SDK with
        /// this app ID.
        /// </summary>
        public static void Initialize(string appId)
        {
        }

        public static void SetiOSAppPauseOnBackground(bool pause)
        {
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            /// <summary>
            /// Each builder method here ignores its argument and returns the builder unchanged,
            /// while the real SDK adds keywords, child-directed tagging and extras to the request.
            /// </summary>
            public Builder AddKeyword(string keyword) => this;

            public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) => this;

            public Builder AddExtra(string key, string value) => this;

            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>
    /// What an interstitial and a rewarded video share: an ad loads from a unit ID and is shown once
    /// a load.
    /// </summary>
    public abstract class Ad
    {
        bool loaded;
        protected bool destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
#pragma warning disable CS0067 // Declared for AdMobManager; no app is left here.
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore CS0067

        public bool IsLoaded() => loaded;

        protected void Load(string adUnitId)
        {
            Engine.NextFrame(() =>
            {
                if (destroyed)
                {
                    return;
                }

                loaded = !string.IsNullOrEmpty(adUnitId) && !Engine.Offline;
                if (loaded)
                {
                    Engine.Raise(OnAdLoaded, handler => handler(this, EventArgs.Empty));
                }
                else
                {
                    var args = new AdFailedToLoadEventArgs { Message = "No fill" };
                    Engine.Raise(OnAdFailedToLoad, handler => handler(this, args));
                }
            });
        }

        protected bool Open()
        {
            if (!loaded)
            {
                return false;
            }

            loaded = false;
            Engine.Raise(OnAdOpening, handler => handler(this, EventArgs.Empty));
            return true;
        }

        protected void Close() => Engine.Raise(OnAdClosed, handler => handler(this, EventArgs.Empty));
    }

    public class InterstitialAd : Ad
    {
        readonly string adUnitId;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request) => Load(adUnitId);

        public void Show()
        {
            if (Open())
            {
                Engine.NextFrame(Close);
            }
        }

        public void Destroy() => destroyed = true;
    }

    public class RewardBasedVideoAd : Ad
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) => Load(adUnitId);

        public void Show()
        {
            if (!Open())
            {
                return;
            }

            Engine.Raise(OnAdStarted, handler => handler(this, EventArgs.Empty));
            Engine.NextFrame(() =>
            {
                if (!Engine.ClosesRewardedVideosEarly)
                {
                    // This stub always rewards 10 coins, whereas the real SDK reports the reward
                    // set for the ad unit.
                    var reward = new Reward { Type = "coins", Amount = 10 };
                    Engine.Raise(OnAdRewarded, handler => handler(this, reward));
                }

                Close();
            });
        }
    }
}
