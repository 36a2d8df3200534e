/*
 * Registers with AdvertisementManager as a provider that never reports an ad ready and answers any
 * direct show call at once with Failed.
 */
using UnityEngine;

namespace Dorderel
{
    [RequireComponent(typeof(AdvertisementManager))]
    public class HeyZapManager : MonoBehaviour, IAdManager
    {
        public int order;

        [Header("Publisher Settings")]
        [SerializeField] private string publisherID;

        private InterstitialCallback interstitialCallback;
        private RewardedAdCallback rewardedAdCallback;

        public int Order => order;

        void Awake()
        {
            gameObject.GetComponent<AdvertisementManager>().RegisterAdManager(this);
        }

        void Start()
        {
        }

        #region IAdManager

        public bool isInterstitialReady()
        {
            // Returning false makes AdvertisementManager's rotation and readiness checks pass over
            // this provider.
            return false;
        }

        public bool IsRewardedVideoReady()
        {
            return false;
        }

        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
            // The result is reported at once, so callers are not left waiting.
            resultCallback(AdResult.Failed);
        }

        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
            // Uses the same placeholder reward type and amount as the other providers' failure
            // reports.
            resultCallback(AdResult.Failed, "virtual_currency", 1);
        }

        public void ShowMediationTest()
        {
        }

        public void ShowConsentWindow()
        {
        }

        #endregion
    }
}
