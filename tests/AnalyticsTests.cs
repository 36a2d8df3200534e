/*
 * Drives AnalyticsManager and its Facebook and Firebase controllers through the scene harness:
 * each test sets inspector JSON, posts tracking messages on the static bus and counts printed
 * lines. Count searches all output so far for a substring, so a list of counts holds running
 * totals and a prefix matches every event starting with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Dorderel.Tests
{
    public class AnalyticsTests : SceneTest
    {
        [Fact]
        public void ATrackedMessageReachesFacebookUnlessItsFlagIsOff()
        {
            var analytics = Analytics(@"{""login"": true}");
            Play(1);

            Post(AnalyticsManager.TrackLoginMessageID, ("socialNetwork", "Facebook"));
            // Overwriting the live component turns tracking off between the two posts, so the flag
            // is read as each message arrives.
            JsonUtility.FromJsonOverwrite(@"{""login"": false}", analytics.GetComponent<AnalyticsManager>());
            Post(AnalyticsManager.TrackLoginMessageID, ("socialNetwork", "Facebook"));

            Assert.Equal(1, Count("Facebook event: Login"));
        }

        [Fact]
        public void TheAdCountsFireAtAListedCountOnlyAndDebugBuildsDivideTheCountByTen()
        {
            Analytics(@"{""numberOfInterstitialsToTrack"": [2], ""numberOfRewardedToTrack"": [20]}");
            Play(1);
            var counts = new List<int>();

            for (var i = 0; i < 3; i++)
            {
                Post(AnalyticsManager.TrackInterstitialMessageID);
                Play(1);
                // The totals run 0, 1, 1: only the second interstitial matches the listed 2, and
                // the third adds nothing.
                counts.Add(Count("Facebook event: Ads_Interstitial_2 1"));
            }

            // In a debug build the listed 20 becomes 20 / 10 = 2, so the second rewarded video
            // prints the event under its listed name.
            Debug.isDebugBuild = true;
            for (var i = 0; i < 2; i++)
            {
                Post(AnalyticsManager.TrackRewardedVideoMessageID);
                Play(1);
                counts.Add(Count("Facebook event: Ads_Rewarded_20 1"));
            }

            Assert.Equal(new[] { 0, 1, 1, 0, 1 }, counts);
        }

        [Fact]
        public void AFirstLaunchSchedulesRetentionAndALaunchOnOrPastTheDayFiresItOnce()
        {
            var retention = new List<int>();
            for (var launch = 1; launch <= 4; launch++)
            {
                if (launch == 3)
                {
                    PlayerPrefs.SetString("RetentionDay1", DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
                }

                var analytics = Analytics(@"{""dayToTrackRetention"": [0, 1]}");
                Play(11, 1f);
                // Destroying the object ends a launch, while player prefs keep the schedule for
                // the next one until the test is disposed.
                UnityEngine.Object.Destroy(analytics);
                retention.Add(Count("Facebook event: Retention_Day_"));
                if (launch == 1)
                {
                    Assert.Equal(DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"), PlayerPrefs.GetString("RetentionDay1", ""));
                }
            }

            // The first launch only schedules, the second, still on day 0, prints one event, the
            // third, after the day-1 date was moved two days back, the other, and the fourth none.
            Assert.Equal(new[] { 0, 1, 2, 2 }, retention);
            Assert.Equal(1, Count("Facebook event: Retention_Day_0 1"));
            Assert.Equal(1, Count("Facebook event: Retention_Day_1 1"));
        }

        [Fact]
        public void OnlyListedLevelsAreTrackedAndABadLevelIsNotTracked()
        {
            Analytics(@"{""levelsToTrack"": [5]}");
            Play(1);

            Post(AnalyticsManager.TrackLevelProgressionMessageID, ("level", 4));
            Post(AnalyticsManager.TrackLevelProgressionMessageID, ("level", 5));
            // A long 5 is refused with a format message although 5 is listed, so the level must be
            // an int.
            Post(AnalyticsManager.TrackLevelProgressionMessageID, ("level", 5L));

            Assert.Equal(1, Count("Facebook event: Progress_Level_"));
            Assert.Equal(1, Count("Progress_Level_5"));
            Assert.Equal(1, Count("Incorrect level format"));
        }

        [Fact]
        public void CoinsAndPurchasesFallBackOnDefaultsAndNeedTheirOriginOrBundle()
        {
            Analytics(@"{""coinsAdded"": true, ""IAP"": true}");
            Play(1);

            Post(AnalyticsManager.TrackObtainedCoinsMessageID, ("origin", "Shop"));
            // A string count falls back to 0, as does a missing one, which gives the two coins=0
            // events for Shop.
            Post(AnalyticsManager.TrackObtainedCoinsMessageID, ("origin", "Shop"), ("coins", "50"));
            Post(AnalyticsManager.TrackObtainedCoinsMessageID, ("coins", 50));
            // The double price is refused and printed as 0, and the next post lacks a bundle, so
            // it prints no purchase.
            Post(AnalyticsManager.TrackIAPMessageID, ("bundleID", "coins100"), ("price", 0.99));
            Post(AnalyticsManager.TrackIAPMessageID, ("price", 0.99f), ("currency", "EUR"));

            Assert.Equal(2, Count("Facebook event: Coins_Added 1 origin=Shop coins=0"));
            Assert.Equal(2, Count("Incorrect obtained coins format"));
            Assert.Equal(1, Count("Facebook purchase: 0 $$"));
            Assert.Equal(1, Count("Facebook purchase:"));
            Assert.Equal(1, Count("Incorrect price format"));
        }
    }
}
