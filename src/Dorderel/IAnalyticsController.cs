using System.Collections.Generic;

namespace Dorderel
{
    /// <summary>
    /// An analytics backend; each one registers with the AnalyticsManager on its GameObject, which
    /// fans every tracked event out to all of them.
    /// </summary>
    public interface IAnalyticsController
    {
        void TrackEvent(string eventName, int numToSum, Dictionary<string, object> eventParams);

        void TrackBase();

        void TrackScreen(string screenName);

        void TrackLogin(string socialNetwork);

        void TrackInvite(int amount, string socialNetwork);

        void TrackShare(string socialNetwork);

        void TrackLevelProgression(int currentLevel);

        void TrackMovesAdded();

        void TrackObtainedCoins(string origin, int coins);

        void TrackRate(string origin);

        void TrackShowRatePopup(string origin);

        void TrackIAP(string bundleID, float price, string currency);

        void TrackInterstitial(int numAds);

        void TrackRewardedVideo(int numAds);
    }
}
