/*
 * Adapts the Google Mobile Ads SDK to the IAdManager interface so AdvertisementManager can use it
 * as one provider among several. It registers itself in Awake; in Start it initializes the SDK
 * and, if AdvertisementManager enables each kind, preloads an interstitial and a rewarded video.
 * SDK events become AdResult calls on the one pending callback stored per ad kind. A closed ad is
 * requested again at once. A failed load is retried after a delay that doubles on each retry and
 * drops back to 5 seconds once an ad loads.
 */
using System;
using System.Collections;
using GoogleMobileAds.Api;
using UnityEngine;

namespace Dorderel
{
    [RequireComponent(typeof(AdvertisementManager))]
    public class AdMobManager : MonoBehaviour, IAdManager
    {
        /// <summary>
        /// Position this provider asks for in AdvertisementManager's list; a negative value makes
        /// it the fallback provider instead.
        /// </summary>
        public int order;

        /// <summary>
        /// Each platform has its own app and unit IDs. Start and the request methods choose the iOS
        /// set on an iPhone player and the Android set on any other platform.
        /// </summary>
        [Header("Publisher Settings")] [Header("Android")] [SerializeField]
        private string androidAppID;

        [SerializeField] private string androidInterstitialUnitID;
        [SerializeField] private string androidRewardedAdUnitID;

        [Header("iOS")] [SerializeField] private string iosAppID;
        [SerializeField] private string iosInterstitialUnitID;
        [SerializeField] private string iosRewardedAdUnitID;

        /// <summary>
        /// A new object is created for each request; RequestInterstitial destroys the previous one
        /// first.
        /// </summary>
        private InterstitialAd interstitial;
        /// <summary>
        /// Wait before the next interstitial retry. It goes 5, 10, 20 seconds over three failed
        /// loads in a row, and HandleOnAdLoaded resets it to 5.
        /// </summary>
        private float interstitialDelaySeconds = 5;

        /// <summary>
        /// Holds the SDK singleton, and is set only when rewarded video is enabled in
        /// AdvertisementManager.
        /// </summary>
        private RewardBasedVideoAd rewardBasedVideo;
        private float rewardedDelaySeconds = 5;
        /// <summary>
        /// Stored by ShowInterstitial and used by the load-failure and close handlers.
        /// </summary>
        private InterstitialCallback interstitialCallback;
        private RewardedAdCallback rewardedAdCallback;
        /// <summary>
        /// Read in Start; the request methods use it to switch to fixed unit IDs in debug builds.
        /// </summary>
        private bool isDebugBuild;

        public int Order => order;

        void Awake()
        {
            // Unity runs every Awake before any Start, so AdvertisementManager's list is filled
            // before any provider starts loading ads.
            gameObject.GetComponent<AdvertisementManager>().RegisterAdManager(this);
        }

        public bool isInterstitialReady()
        {
            return interstitial.IsLoaded();
        }

        public bool IsRewardedVideoReady()
        {
            return rewardBasedVideo.IsLoaded();
        }

        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
            // The callback is stored before the loaded check, so a later load-failure event can
            // still report to it.
            interstitialCallback = resultCallback;
            if (interstitial != null && interstitial.IsLoaded())
            {
                interstitial.Show();
            }
        }

        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
            if (IsRewardedVideoReady())
            {
                rewardedAdCallback = resultCallback;
                rewardBasedVideo.Show();
            }
            else
            {
                print("Reward based video ad is not ready yet");
                // A video that isn't loaded is reported at once with the same placeholder reward
                // the other providers use.
                resultCallback(AdResult.Failed, "virtual_currency", 1);
            }
        }

        public void ShowConsentWindow()
        {
        }

        public void ShowMediationTest()
        {
        }

        void Start()
        {
            isDebugBuild = Debug.isDebugBuild;
            print("DebugBuild = " + isDebugBuild);
            // An Apple device takes the iOS settings, any other the Android ones.
            string appId = Application.platform == RuntimePlatform.IPhonePlayer ? iosAppID : androidAppID;
            MobileAds.SetiOSAppPauseOnBackground(true);

            // Initialize the Google Mobile Ads SDK.
            MobileAds.Initialize(appId);

            // This reads Instance, which AdvertisementManager's Awake has already set. The flags
            // are read only here, so changing them later starts no loading.
            if (AdvertisementManager.Instance.EnableRewardedVideo)
            {
                // Get singleton reward based video ad reference.
                rewardBasedVideo = RewardBasedVideoAd.Instance;

                // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
                rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
                // Start runs once per component, so each handler is added to the singleton only
                // once.
                rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
                rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
                rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
                rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
                rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
                rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;

                // The first request starts the cycle: a close reloads at once and a failure
                // schedules a delayed retry.
                RequestRewardBasedVideo();
            }

            if (AdvertisementManager.Instance.EnableInterstitial)
            {
                RequestInterstitial();
            }
        }

        /// <summary>
        /// Both ad kinds use the same request: one keyword, not tagged as child-directed, and one
        /// extra.
        /// </summary>
        private AdRequest CreateAdRequest()
        {
            return new AdRequest.Builder()
                .AddKeyword("game")
                .TagForChildDirectedTreatment(false)
                .AddExtra("color_bg", "9B30FF")
                .Build();
        }

        private void RequestInterstitial()
        {
            // Debug builds use a fixed unit ID and ignore the inspector values.
            string adUnitId = isDebugBuild
                              ? "ca-app-pub-3940256099942544/1033173712"
                              : Application.platform == RuntimePlatform.IPhonePlayer
                                  ? iosInterstitialUnitID
                                  : androidInterstitialUnitID;

            // The old ad is destroyed before the field is overwritten, so only one interstitial
            // object is live at a time.
            if (interstitial != null)
            {
                interstitial.Destroy();
            }

            // Create an interstitial.
            interstitial = new InterstitialAd(adUnitId);

            // Register for ad events.
            interstitial.OnAdLoaded += HandleOnAdLoaded;
            // The handlers are attached to each new object, so none is attached twice.
            interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            interstitial.OnAdOpening += HandleOnAdOpened;
            interstitial.OnAdClosed += HandleOnAdClosed;
            interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

            // Load an interstitial ad.
            interstitial.LoadAd(CreateAdRequest());
        }

        /// <summary>
        /// The delay is doubled after the request, so each later failure waits twice as long as the
        /// one before.
        /// </summary>
        private IEnumerator RequestInterstitialDelayed()
        {
            yield return new WaitForSeconds(interstitialDelaySeconds);
            RequestInterstitial();
            interstitialDelaySeconds *= 2;
        }

        private void RequestRewardBasedVideo()
        {
            string adUnitId = isDebugBuild
                              ? "ca-app-pub-3940256099942544/5224354917"
                              : Application.platform == RuntimePlatform.IPhonePlayer
                                  ? iosRewardedAdUnitID
                                  : androidRewardedAdUnitID;

            print("RequestRewardBaseVideo " + adUnitId);

            // The singleton takes the unit ID with each load call rather than at construction.
            rewardBasedVideo.LoadAd(CreateAdRequest(), adUnitId);
        }

        private IEnumerator RequestRewardedDelayed()
        {
            yield return new WaitForSeconds(rewardedDelaySeconds);
            RequestRewardBasedVideo();
            rewardedDelaySeconds *= 2;
        }

        #region Interstitial callback handlers

        public void HandleOnAdLoaded(object sender, EventArgs args)
        {
            interstitialDelaySeconds = 5;
        }

        public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            MonoBehaviour.print("HandleFailedToReceiveAd event received with message: "
                                + args.Message);
            print("Retrying after some time...");
            // The failure goes to any stored callback before a retry is scheduled on this
            // component.
            if (interstitialCallback != null)
            {
                interstitialCallback.Invoke(AdResult.Failed);
            }

            // This coroutine runs on this component, so it stops if the component's GameObject is
            // disabled or destroyed.
            StartCoroutine(RequestInterstitialDelayed());
        }

        public void HandleOnAdOpened(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleAdOpened event received");
        }

        public void HandleOnAdClosed(object sender, EventArgs args)
        {
            // The callback is cleared after Finished, so a later close reports nothing.
            if (interstitialCallback != null)
            {
                print("TrackInterstitial: Calling Interstitial Callback");
                interstitialCallback.Invoke(AdResult.Finished);
                interstitialCallback = null;
            }

            print("HandleAdClosed event received");
            // A closed ad is replaced at once with no delay, unlike a failed load.
            RequestInterstitial();
        }

        public void HandleOnAdLeavingApplication(object sender, EventArgs args)
        {
            MonoBehaviour.print("HandleAdLeavingApplication event received");
        }

        #endregion

        #region RewardBasedVideo callback handlers

        public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
        {
            print("HandleRewardBasedVideoLoaded event received");
            // A successful load restarts the rewarded retry backoff at 5 seconds.
            rewardedDelaySeconds = 5;
        }

        public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            MonoBehaviour.print(
                "HandleRewardBasedVideoFailedToLoad event received with message: "
                + args.Message);
            print("Retrying...");
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback.Invoke(AdResult.Failed, "virtual_currency", 1);
            }

            // Retries use the same doubling delay scheme as interstitials.
            StartCoroutine(RequestRewardedDelayed());
        }

        public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
        {
            print("HandleRewardBasedVideoOpened event received");
        }

        public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
        {
            print("HandleRewardBasedVideoStarted event received");
        }

        /// <summary>
        /// The Rewarded event comes first and reports Finished; a video closed before it is
        /// reported Skipped here.
        /// </summary>
        public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback.Invoke(AdResult.Skipped, "virtual_currency", 1);
                rewardedAdCallback = null;
            }

            // The next video is requested as soon as this one closes.
            RequestRewardBasedVideo();
            print("HandleRewardBasedVideoClosed event received");
        }

        public void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            // The SDK's own reward type and amount are passed on, not the fixed placeholder reward
            // used for failures.
            string type = args.Type;
            double amount = args.Amount;
            print("HandleRewardBasedVideoRewarded event received for "
                  + amount.ToString() + " " + type);
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback.Invoke(AdResult.Finished, type, amount);
                // Clearing the callback here is what keeps the later close event from also
                // reporting Skipped.
                rewardedAdCallback = null;
            }
        }

        public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
        {
            print("HandleRewardBasedVideoLeftApplication event received");
        }

        #endregion
    }
}
