// Stand-in for Unity Ads' Monetization API (UnityEngine.Monetization), an ad service that can't be
// had here: the members that UnityAdsManager calls. Every placement is ready once the service is
// initialized with a game ID, and a shown ad finishes on the next frame.
using System;

namespace UnityEngine.Monetization
{
    public enum ShowResult
    {
        Finished,
        Skipped,
        Failed
    }

    public static class Monetization
    {
        static bool initialized;

        public static void Initialize(string gameId, bool testMode) => initialized = !string.IsNullOrEmpty(gameId);

        public static bool IsReady(string placementId) => initialized;

        public static ShowAdPlacementContent GetPlacementContent(string placementId) => new ShowAdPlacementContent();
    }

    public class ShowAdPlacementContent
    {
        public void Show(Action<ShowResult> showResultCallback) =>
            Engine.NextFrame(() => Engine.Raise(showResultCallback, callback => callback(ShowResult.Finished)));
    }
}
