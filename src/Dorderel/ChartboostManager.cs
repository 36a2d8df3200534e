/*
 * Adapts the Chartboost SDK to IAdManager. It relies on the SDK's auto-caching and reports itself
 * ready at all times, so whether an ad really showed comes only from SDK events. Show stores one
 * pending callback per ad kind. The static SDK event handlers, attached on enable and detached on
 * disable, turn events into AdResult calls and clear the callback, so each show gets at most one
 * report through these handlers.
 */
using ChartboostSDK;
using UnityEngine;

namespace Dorderel
{
    [RequireComponent(typeof(AdvertisementManager))]
    public class ChartboostManager : MonoBehaviour, IAdManager
    {
        /// <summary>
        /// A negative order registers this provider as AdvertisementManager's fallback.
        /// </summary>
        public int order;

        private InterstitialCallback interstitialCallback;
        private RewardedAdCallback rewardedAdCallback;

        public int Order => order;

        void Awake()
        {
            gameObject.GetComponent<AdvertisementManager>().RegisterAdManager(this);
        }

        void Start()
        {
            // With auto-caching on, the SDK fetches ads itself and nothing here asks it to cache.
            Chartboost.setAutoCacheAds(true);
            Chartboost.restrictDataCollection(true);
            Debug.Log("Is Initialized: " + Chartboost.isInitialized());
        }

        /// <summary>
        /// Handlers are added on every enable and removed on disable, so each is registered once.
        /// </summary>
        void OnEnable()
        {
            SetupDelegates();
        }

        void OnDisable()
        {
            // The SDK events are static, so detaching here keeps a disabled component from
            // receiving callbacks.
            Chartboost.didInitialize -= didInitialize;
            Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
            Chartboost.didDismissRewardedVideo -= didDismissRewardedVideo;
            Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
            Chartboost.didDismissInterstitial -= didDismissInterstitial;
        }

        void SetupDelegates()
        {
            Chartboost.didInitialize += didInitialize;
            Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
            Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
            Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
            Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
            Chartboost.didDismissInterstitial += didDismissInterstitial;
        }

        private void didInitialize(bool isInitialized)
        {
            Debug.Log("Chartboost initialized = " + isInitialized);
        }

        private void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
        {
            Debug.Log("Chartboost fail to load RW " + error);
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback(AdResult.Failed, "virtual_currency", 1);
                // Cleared so the dismiss event that may follow cannot report a second result.
                rewardedAdCallback = null;
            }
        }

        private void didCompleteRewardedVideo(CBLocation location, int reward)
        {
            if (rewardedAdCallback != null)
            {
                // The SDK's integer reward is passed on as the amount; other paths use the
                // placeholder 1.
                rewardedAdCallback(AdResult.Finished, "virtual_currency", reward);
                rewardedAdCallback = null;
            }
        }

        /// <summary>
        /// Comes after didCompleteRewardedVideo, so a video dismissed before its end is reported
        /// Skipped.
        /// </summary>
        private void didDismissRewardedVideo(CBLocation location)
        {
            if (rewardedAdCallback != null)
            {
                rewardedAdCallback(AdResult.Skipped, "virtual_currency", 1);
                rewardedAdCallback = null;
            }
        }

        private void didFailToLoadInterstitial(CBLocation location, CBImpressionError error)
        {
            if (interstitialCallback != null)
            {
                // Cleared after reporting, as in every handler here, so one show call gets one
                // result.
                interstitialCallback(AdResult.Failed);
                interstitialCallback = null;
            }
        }

        private void didDismissInterstitial(CBLocation location)
        {
            if (interstitialCallback != null)
            {
                interstitialCallback(AdResult.Finished);
                interstitialCallback = null;
            }
        }

        #region IAdManager

        public bool isInterstitialReady()
        {
            // Returning true means AdvertisementManager picks this provider whenever its rotation
            // reaches it, before trying the next provider or the fallback.
            return true;
        }

        public bool IsRewardedVideoReady()
        {
            return true;
        }

        public void ShowConsentWindow()
        {
        }

        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
            // The callback is stored before the show call so the SDK events can find it.
            interstitialCallback = resultCallback;
            Debug.Log("Chartboost::ShowInterstitial");
            // The default location is used for every show.
            Chartboost.showInterstitial(CBLocation.Default);
        }

        public void ShowMediationTest()
        {
        }

        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
            rewardedAdCallback = resultCallback;
            Chartboost.showRewardedVideo(CBLocation.Default);
        }

        #endregion
    }
}
