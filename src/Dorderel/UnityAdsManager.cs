/*
 * Adapts Unity's Monetization API to IAdManager, showing placements by name and turning ShowResult
 * into AdResult through a lookup table. Start initializes with the game ID for the platform, in
 * test mode for debug builds. A rewarded show runs at once or reports NotReady and marks the next
 * readiness check false. An interstitial show returns at once and waits in a coroutine, checking
 * every 0.25 seconds, until the placement is ready.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Monetization;

namespace Dorderel
{
    [RequireComponent(typeof(AdvertisementManager))]
    [HelpURL("https://unityads.unity3d.com/help/monetization/integration-guide-unity")]
    public class UnityAdsManager : MonoBehaviour, IAdManager
    {
        public string appleGameId;
        public string googleGameId;

        public int order;
        [Header("This component uses Services Window integration (See Help)")]
        [Space(20)]
        public string rewardedVideoPlacement = "rewardedVideo";
        public string interstitialVideoPlacement = "video";

        /// <summary>
        /// Set when a rewarded show finds nothing ready. The next IsRewardedVideoReady call returns
        /// false once and clears it.
        /// </summary>
        private bool wasNotReady;
        private RewardedAdCallback rewardedAdCallback;
        /// <summary>
        /// Maps the three ShowResult values to AdResult.
        /// </summary>
        private Dictionary<ShowResult, AdResult> _conversionTable = new Dictionary<ShowResult, AdResult>
        {
            {ShowResult.Finished, AdResult.Finished},
            {ShowResult.Skipped, AdResult.Skipped},
            {ShowResult.Failed, AdResult.Failed}
        };
        private InterstitialCallback interstitialCallback;

        public int Order => order;

        void Awake()
        {
            gameObject.GetComponent<AdvertisementManager>().RegisterAdManager(this);
        }

        void Start()
        {
            // The second argument turns on test mode whenever the build is a debug build.
            Monetization.Initialize(Application.platform == RuntimePlatform.IPhonePlayer ? appleGameId : googleGameId,
                                    Debug.isDebugBuild);
        }

        public bool IsRewardedVideoReady()
        {
            // For example, after a NotReady show the next check returns false even if the
            // placement became ready, and the check after that asks the SDK.
            if (wasNotReady)
            {
                wasNotReady = false;
                return false;
            }

            return Monetization.IsReady(rewardedVideoPlacement);
        }

        public void ShowRewardedVideo(RewardedAdCallback resultCallback)
        {
            rewardedAdCallback = resultCallback;
            if (Monetization.IsReady(rewardedVideoPlacement))
            {
                var ad = Monetization.GetPlacementContent(rewardedVideoPlacement) as ShowAdPlacementContent;

                if (ad != null)
                {
                    ad.Show(HandleShowResult);
                }
            }
            else
            {
                wasNotReady = true;
                // NotReady is reported at once with the placeholder reward.
                resultCallback(AdResult.NotReady, "virtual_currency", 1);
            }
        }

        void HandleShowResult(ShowResult result)
        {
            if (rewardedAdCallback != null)
            {
                // Every rewarded result carries the placeholder reward, not an amount from the
                // SDK.
                rewardedAdCallback(_conversionTable[result], "virtual_currency", 1);
            }
        }

        public bool isInterstitialReady()
        {
            return Monetization.IsReady(interstitialVideoPlacement);
        }

        public void ShowInterstitial(InterstitialCallback resultCallback)
        {
            // Returns before anything is shown; the callback is stored only when the coroutine
            // reaches the show.
            StartCoroutine(ShowAdWhenReady(resultCallback));
        }

        void HandleShowResultInterstitial(ShowResult result)
        {
            if (interstitialCallback != null)
            {
                interstitialCallback(_conversionTable[result]);
            }
        }

        IEnumerator ShowAdWhenReady(InterstitialCallback resultCallback)
        {
            // There is no time limit; the wait ends only when the placement is ready or the
            // coroutine stops with this component's GameObject.
            while (!Monetization.IsReady(interstitialVideoPlacement))
            {
                yield return new WaitForSeconds(0.25f);
            }

            // Assigned just before showing, so an older pending callback keeps the field until
            // this point.
            interstitialCallback = resultCallback;
            var ad = Monetization.GetPlacementContent(interstitialVideoPlacement) as ShowAdPlacementContent;

            ad?.Show(HandleShowResultInterstitial);
        }

        public void ShowConsentWindow()
        {
        }

        public void ShowMediationTest()
        {
        }
    }
}
