/*
 * Unity component that joins a sibling AdvertisementManager as one IAdManager, registering itself
 * in Awake and exposing an Inspector-set order value and per-platform app keys.
 */
using UnityEngine.Advertisements;
using UnityEngine;

namespace Dorderel
{
    /// <summary>
    /// Unity adds an AdvertisementManager to the GameObject if it is missing, so the GetComponent
    /// call in Awake finds one.
    /// </summary>
    [RequireComponent(typeof(AdvertisementManager))]
    public class AppMediationManager : MonoBehaviour, IAdManager
    {
        /// <summary>
        /// Read-only view of the Inspector field order, which defaults to 1.
        /// </summary>
        public int Order { get { return order; } }

        [Header("Publisher Settings")] public string APP_KEY_iOS;
        public string APP_KEY_Android;
        public int order = 1;

        InterstitialCallback interstitialCallback;
        RewardedAdCallback rewardedCallback;

        private void Awake()
        {
            // Registration runs in Awake, ahead of any Start method.
            GetComponent<AdvertisementManager>().RegisterAdManager(this);
        }

        public bool isInterstitialReady()
        {
            return true;
        }

        public bool IsRewardedVideoReady()
        {
            return true;
        }

        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
        }

        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
        }

        public void ShowConsentWindow()
        {
        }

        public void ShowMediationTest()
        {
        }
    }
}
