namespace Dorderel
{
    public delegate void InterstitialCallback(AdResult result);

    public delegate void RewardedAdCallback(AdResult result, string type, double amount);

    /// <summary>
    /// An ad network that AdvertisementManager rotates through. Order is the slot in the rotation;
    /// a negative Order makes the provider the fallback.
    /// </summary>
    public interface IAdManager
    {
        int Order { get; }

        bool isInterstitialReady();

        bool IsRewardedVideoReady();

        void ShowInterstitial(InterstitialCallback resultCallback);

        void ShowRewardedVideo(RewardedAdCallback resultCallback);

        void ShowConsentWindow();

        void ShowMediationTest();
    }
}
