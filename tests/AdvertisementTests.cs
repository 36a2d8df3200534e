/*
 * Tests of the ad mediation. Each test builds a scene with the SceneTest helpers, plays frames,
 * and then checks callbacks, object state and the console output that Output and Count read.
 * Engine.Offline and Engine.ClosesRewardedVideosEarly play the device and the player. While
 * offline, Chartboost raises a load failure on the next frame instead of ending the ad, and
 * closing early leaves out its completion event. Most tests add providers to the object that Ads
 * returns, activate it and play a frame or two before asking for ads. Shown reads back from the
 * providers' log lines which provider showed each interstitial.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Monetization;
using Xunit;

namespace Dorderel.Tests
{
    public class AdvertisementTests : SceneTest
    {
        /// <summary>
        /// These are Android unit IDs, and Android is what Application.platform reports unless a
        /// test sets it otherwise.
        /// </summary>
        const string AdMob = @"{""order"": 0, ""androidInterstitialUnitID"": ""unit/1"", ""androidRewardedAdUnitID"": ""unit/2""}";
        const string Fallback = @"{""order"": -1}";

        /// <summary>
        /// The providers that showed an interstitial, in order, from what they print.
        /// </summary>
        List<string> Shown() => Output.Split('\n')
            .Where(line => line.StartsWith("HandleAdOpened") || line.StartsWith("Chartboost::ShowInterstitial"))
            .Select(line => line.StartsWith("Chartboost") ? "Chartboost" : "AdMob").ToList();

        [Fact]
        public void AnInterstitialAskedForByMessageIsShownWithTheMusicPausedUntilItEndsAndIsTracked()
        {
            var ads = Ads();
            Add<AdMobManager>(ads, AdMob);
            ads.SetActive(true);
            Analytics(@"{""numberOfInterstitialsToTrack"": [1]}");
            var music = Observe(AdvertisementManager.PauseMusicMessageID, AdvertisementManager.UnpauseMusicMessageID);
            var results = new List<AdResult>();
            Play(2);

            Post(AdvertisementManager.ShowInterstitialMessageID, ("level", 4), ("callback", (InterstitialCallback) results.Add));
            // This is asserted before any frame is played, so the ad opens and the music pause is
            // posted within Post itself.
            Assert.Equal(new[] { "AdMob" }, Shown());
            Assert.Equal(new[] { AdvertisementManager.PauseMusicMessageID }, music);
            // The next ad fails to load, after this one has ended.
            Engine.Offline = true;
            Play(2);

            Assert.Equal(new[] { AdvertisementManager.PauseMusicMessageID, AdvertisementManager.UnpauseMusicMessageID }, music);
            Assert.Equal(new[] { AdResult.Finished }, results);
            // FB.LogAppEvent writes the event name and then the value to sum, so this matches one
            // Ads_Interstitial_1 event summed with 1. The [1] given to Analytics makes the first
            // interstitial the tracked one.
            Assert.Equal(1, Count("Facebook event: Ads_Interstitial_1 1"));
        }

        [Fact]
        public void ARewardedVideoGivesTheCallerItsRewardOnceAndAVideoClosedEarlyIsSkipped()
        {
            var ads = Ads();
            Add<AdMobManager>(ads, AdMob);
            ads.SetActive(true);
            Play(2);
            var results = new List<(AdResult, string, double)>();
            RewardedAdCallback callback = (result, type, amount) => results.Add((result, type, amount));

            // The flag is set back only after Play(2), so it holds for the whole first video and
            // for none of the second.
            Engine.ClosesRewardedVideosEarly = true;
            Assert.True(AdvertisementManager.ShowRewardedVideo(callback));
            Play(2);
            Engine.ClosesRewardedVideosEarly = false;
            Assert.True(AdvertisementManager.ShowRewardedVideo(callback));
            // The next video fails to load, after this one has ended.
            Engine.Offline = true;
            Play(2);

            // A video closed early gives Skipped with 1 virtual_currency, and one watched to its
            // end gives Finished with 10 coins. One entry per video shows that each reward is
            // handed on once.
            Assert.Equal(new[] { (AdResult.Skipped, "virtual_currency", 1.0), (AdResult.Finished, "coins", 10.0) }, results);
        }

        [Fact]
        public void TheAdButtonHidesWhileNoInterstitialIsReadyAndShowsOnceOneIs()
        {
            var ads = Ads();
            Add<AdMobManager>(ads, AdMob);
            ads.SetActive(true);
            var button = Inactive("Ad Button");
            Add<AdButton>(button);
            button.SetActive(true);

            // After one frame no interstitial is ready and the button has hidden its object; after
            // three frames in all, the button is shown again.
            Play(1);
            Assert.False(button.activeSelf);

            Play(2);
            Assert.True(button.activeSelf);
        }

        [Fact]
        public void AdMobRetriesAFailedLoadAfterFiveSecondsThenAfterTenMore()
        {
            var ads = Ads(@"{""enableRewardedVideo"": false}");
            // Unlike the other AdMob scenes, this one has no unit IDs and no rewarded video.
            Add<AdMobManager>(ads, @"{""order"": 0}");
            ads.SetActive(true);
            var failures = new List<int>();

            for (var second = 1; second <= 19; second++)
            {
                // Each pass plays one frame of a whole second and records the running count of
                // failed loads.
                Play(1, 1f);
                failures.Add(Count("HandleFailedToReceiveAd"));
            }

            // Loaded at 1 s, failed at 2 s; again at 7 s, failed at 8 s; again at 18 s, failed at 19 s.
            Assert.Equal(new[] { 0, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 3 }, failures);
        }

        [Fact]
        public void UnityAdsReportsNotReadyThenSaysNotReadyOnce()
        {
            var ads = Ads();
            var unityAds = Add<UnityAdsManager>(ads, @"{""order"": 0}");
            ads.SetActive(true);
            Play(1);
            AdResult? shown = null;

            // The call comes before Monetization.Initialize, so the NotReady callback runs within
            // it, with no frame played.
            unityAds.ShowRewardedVideo((result, type, amount) => shown = result);
            Monetization.Initialize("1000001", false);

            Assert.Equal(AdResult.NotReady, shown);
            // The same query is made twice in a row. The first, just after a NotReady, still
            // answers false; the second answers true, since Monetization.IsReady now reports the
            // service as initialized.
            Assert.False(unityAds.IsRewardedVideoReady());
            Assert.True(unityAds.IsRewardedVideoReady());
        }

        [Fact]
        public void OnAnAppleDeviceAdMobAndUnityAdsTakeTheirAppleSettings()
        {
            Application.platform = RuntimePlatform.IPhonePlayer;
            var ads = Ads();
            var adMob = Add<AdMobManager>(ads, @"{""order"": 0, ""iosInterstitialUnitID"": ""unit/3"", ""iosRewardedAdUnitID"": ""unit/4""}");
            var unityAds = Add<UnityAdsManager>(ads, @"{""order"": 1, ""appleGameId"": ""1000002""}");
            ads.SetActive(true);
            Play(2);

            // Only the Apple unit IDs and game ID are given, so all three ads being ready shows
            // that those settings were read.
            Assert.True(adMob.isInterstitialReady() && adMob.IsRewardedVideoReady() && unityAds.isInterstitialReady());
        }

        [Fact]
        public void ChartboostHandsOnTheRewardedAmountAndReportsEachAdOnceAsItEndsOrFailsToLoad()
        {
            var ads = Ads();
            Add<ChartboostManager>(ads, @"{""order"": 0}");
            ads.SetActive(true);
            Play(1);
            var rewards = new List<(AdResult, double)>();
            RewardedAdCallback callback = (result, type, reward) => rewards.Add((result, reward));
            var results = new List<AdResult>();

            // Both ads resolve on the next frame: the video completes with 10 and is dismissed,
            // and the interstitial is dismissed.
            AdvertisementManager.ShowRewardedVideo(callback);
            AdvertisementManager.ShowInterstitial(4, results.Add);
            Play(1);
            // Closing early leaves out the completion event, so only the dismissal arrives.
            Engine.ClosesRewardedVideosEarly = true;
            AdvertisementManager.ShowRewardedVideo(callback);
            Play(1);
            // While offline, both load failures arrive on the next frame instead.
            Engine.Offline = true;
            AdvertisementManager.ShowRewardedVideo(callback);
            AdvertisementManager.ShowInterstitial(4, results.Add);
            Play(1);

            // There is one entry per video, although the first video raised both completion and
            // dismissal. Without a completion event, the amount is 1.
            Assert.Equal(new[] { (AdResult.Finished, 10.0), (AdResult.Skipped, 1.0), (AdResult.Failed, 1.0) }, rewards);
            Assert.Equal(new[] { AdResult.Finished, AdResult.Failed }, results);
        }

        [Fact]
        public void HeyZapAsTheFallbackDeclinesAndTheCallerGetsFailed()
        {
            var ads = Ads();
            Add<HeyZapManager>(ads, Fallback);
            ads.SetActive(true);
            Play(1);
            var results = new List<AdResult>();

            // The call returns false and calls back Failed within itself, with no frame played.
            Assert.False(AdvertisementManager.ShowInterstitial(4, results.Add));

            Assert.Equal(new[] { AdResult.Failed }, results);
        }

        [Fact]
        public void ThePrimesSelectorShowsAfterNonPrimesAboveThreeAndOtherwiseAfterTheLevel()
        {
            var ads = Ads(@"{""usePrimesSelector"": true}");
            ads.SetActive(true);
            var manager = ads.GetComponent<AdvertisementManager>();

            // From 0 to 9, the expected levels are the non-primes above 3, and 25 is also
            // non-prime.
            var shown = Enumerable.Range(0, 10).Where(AdvertisementManager.WillShowInterstitial);
            Assert.Equal(new[] { 4, 6, 8, 9 }, shown);
            Assert.True(AdvertisementManager.WillShowInterstitial(25));

            // Overwriting the live component acts as an inspector edit after Awake. With level 5,
            // level 5 gives false and level 7 gives true.
            JsonUtility.FromJsonOverwrite(@"{""usePrimesSelector"": false, ""level"": 5}", manager);
            Assert.False(AdvertisementManager.WillShowInterstitial(5));
            Assert.True(AdvertisementManager.WillShowInterstitial(7));
        }

        [Fact]
        public void FirstServedStartsAtTheFirstProviderAndSequentialTakesThemInTurn()
        {
            var ads = Ads(@"{""mediationType"": 0}");
            Add<AdMobManager>(ads, AdMob);
            Add<ChartboostManager>(ads, @"{""order"": 1}");
            ads.SetActive(true);
            Play(2);

            for (var i = 0; i < 6; i++)
            {
                // The first two requests run with mediationType 0 and the other four with 1. The
                // expected result is AdMob both times under 0, then AdMob and Chartboost by turns.
                if (i == 2)
                {
                    JsonUtility.FromJsonOverwrite(@"{""mediationType"": 1}", ads.GetComponent<AdvertisementManager>());
                }

                AdvertisementManager.ShowInterstitial(4, null);
                Play(2);
            }

            Assert.Equal(new[] { "AdMob", "AdMob", "AdMob", "Chartboost", "AdMob", "Chartboost" }, Shown());
        }

        [Fact]
        public void TheFallbackIsTriedOnlyAfterEveryOrderedProviderDeclined()
        {
            var ads = Ads();
            Add<AdMobManager>(ads, AdMob);
            Add<ChartboostManager>(ads, Fallback);
            ads.SetActive(true);
            Play(2);

            // No frame passes between the two requests, and only the second one reaches the -1
            // provider.
            AdvertisementManager.ShowInterstitial(4, null);
            AdvertisementManager.ShowInterstitial(4, null);

            Assert.Equal(new[] { "AdMob", "Chartboost" }, Shown());
        }

        [Fact]
        public void ARewardedVideoThatNoneShowsIsNotReadyInReleaseAndGivenAnywayInDebug()
        {
            var results = new List<AdResult>();
            foreach (var debug in new[] { false, true })
            {
                Debug.isDebugBuild = debug;
                var ads = Ads();
                Add<HeyZapManager>(ads, Fallback);
                ads.SetActive(true);

                Assert.Equal(debug, AdvertisementManager.ShowRewardedVideo((result, type, amount) => results.Add(result)));
                // Destroying the object at once means the next pass builds its manager with no
                // earlier one alive. Otherwise the second manager's object ends up destroyed, as
                // the last test asserts.
                Object.Destroy(ads);
            }

            Assert.Equal(new[] { AdResult.NotReady, AdResult.Finished }, results);
        }

        [Fact]
        public void ProvidersAreOrderedByOrderWithTheOrderClampedAndMinusOneTheFallback()
        {
            var ads = Ads(@"{""mediationType"": 0}");
            // The providers are added out of order, with Chartboost at 5 and the fallback ahead of
            // AdMob, yet the single request still goes to AdMob at 0.
            Add<ChartboostManager>(ads, @"{""order"": 5}");
            Add<HeyZapManager>(ads, Fallback);
            Add<AdMobManager>(ads, AdMob);
            ads.SetActive(true);
            Play(2);

            AdvertisementManager.ShowInterstitial(4, null);

            Assert.Equal(new[] { "AdMob" }, Shown());
        }

        [Fact]
        public void ASecondManagerDestroysItsOwnObject()
        {
            var ads = Ads();
            ads.SetActive(true);
            var analytics = Analytics("{}");

            var secondAds = Ads();
            secondAds.SetActive(true);
            var secondAnalytics = Analytics("{}");

            // Object's == counts a destroyed object as null, so this holds only when both second
            // objects were destroyed.
            Assert.True(secondAds == null && secondAnalytics == null);
            // The managers on the first objects remain the instances.
            Assert.Same(ads.GetComponent<AdvertisementManager>(), AdvertisementManager.Instance);
            Assert.Same(analytics.GetComponent<AnalyticsManager>(), AnalyticsManager.Instance);
        }
    }
}
