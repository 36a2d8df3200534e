// The start: plays Unity's part for the scripts in src/, on the stand-ins in stubs/. It creates
// the objects that a game's scene would hold, sets their inspector values, plays frames, and
// between them makes the calls that a game would.
using System.Collections.Generic;
using UnityEngine;

namespace Dorderel.Example
{
    static class Program
    {
        /// <summary>
        /// Plays a session in order: the scene objects, the music observers, one frame so that
        /// every component gets Start, the analytics messages, ten levels each followed by an
        /// interstitial request, three rewarded videos and the consent window. Each Play between
        /// steps lets deferred SDK results arrive, since Engine.NextFrame actions run at the end of
        /// the following frame.
        /// </summary>
        static void Main()
        {
            // A scene's objects get their inspector values before Awake: they are created
            // inactive, set, then activated.
            var ads = new GameObject("Ads");
            ads.SetActive(false);
            Add<AdvertisementManager>(ads, @"{""mediationType"": 1, ""usePrimesSelector"": true}");
            Add<AdMobManager>(ads, @"{""order"": 0, ""androidAppID"": ""ca-app-pub-0000000000000000~0000000000"",
                ""androidInterstitialUnitID"": ""ca-app-pub-0000000000000000/1111111111"",
                ""androidRewardedAdUnitID"": ""ca-app-pub-0000000000000000/2222222222""}");
            Add<UnityAdsManager>(ads, @"{""order"": 1, ""googleGameId"": ""1000001"", ""appleGameId"": ""1000002""}");
            Add<ChartboostManager>(ads, @"{""order"": 2}");
            Add<HeyZapManager>(ads, @"{""order"": -1}");
            Add<ConsentEventController>(ads);
            Add<DontDestroyOnLoad>(ads);
            // Activating runs Awake and then OnEnable on each component in the order they were
            // added, finishing one component before starting the next.
            ads.SetActive(true);

            var analytics = new GameObject("Analytics");
            analytics.SetActive(false);
            Add<AnalyticsManager>(analytics, @"{""homeScreen"": true, ""login"": true, ""share"": true, ""invite"": true,
                ""rate"": true, ""movesAdded"": true, ""coinsAdded"": true, ""IAP"": true, ""dayToTrackRetention"": [0, 1],
                ""levelsToTrack"": [1, 5, 10], ""numberOfInterstitialsToTrack"": [1, 5, 10], ""numberOfRewardedToTrack"": [1, 3, 6]}");
            Add<FacebookAnalyticsController>(analytics);
            Add<FirebaseAnalyticsController>(analytics);
            analytics.SetActive(true);

            var adButton = new GameObject("Ad Button");
            // The object is left active, so AdButton gets Awake and OnEnable inside AddComponent;
            // it takes no inspector values.
            adButton.AddComponent<AdButton>();
            new GameObject("Main Camera").AddComponent<AdjustCameraToScreen>();

            MessageManager.main.AddObserver(AdvertisementManager.PauseMusicMessageID,
                message => Debug.Log("Game: music paused"));
            MessageManager.main.AddObserver(AdvertisementManager.UnpauseMusicMessageID,
                message => Debug.Log("Game: music playing again"));

            Play(1);

            // With no pairs, Post sends null data rather than an empty dictionary.
            Post(AnalyticsManager.TrackBaseMessageID);
            Post(AnalyticsManager.TrackScreenMessageID, ("screenName", "Main Menu"));
            Post(AnalyticsManager.TrackLoginMessageID, ("socialNetwork", "Facebook"));
            Post(AnalyticsManager.TrackInviteMessageID, ("socialNetwork", "Facebook"), ("amount", 3));
            Post(AnalyticsManager.TrackShareMessageID, ("socialNetwork", "Facebook"));
            // Nothing observes TrackShowRatePopupMessageID, so the game calls the manager itself.
            AnalyticsManager.TrackShowRatePopup("Level End");
            Post(AnalyticsManager.TrackRateMessageID, ("origin", "Level End"));
            Post(AnalyticsManager.TrackMovesAddedMessageID);
            Post(AnalyticsManager.TrackObtainedCoinsMessageID, ("origin", "Daily Bonus"), ("coins", 50));
            // The f suffix boxes the price as a float, the type that TrackIAP takes.
            Post(AnalyticsManager.TrackIAPMessageID, ("bundleID", "com.example.coins100"), ("price", 0.99f), ("currency", "EUR"));

            for (var level = 1; level <= 10; level++)
            {
                // A for loop shares one level variable across all iterations, so a callback that
                // captured it and ran later would read 11, its value after the loop. This copy
                // gives each iteration's callback its own level.
                var finished = level;
                Debug.Log("Game: level " + finished + " finished");
                Post(AnalyticsManager.TrackLevelProgressionMessageID, ("level", finished));
                // The cast gives the lambda a delegate type, which it needs before it can be boxed
                // into the message data.
                Post(AdvertisementManager.ShowInterstitialMessageID, ("level", finished),
                    ("callback", (InterstitialCallback) (result =>
                        Debug.Log("Game: interstitial after level " + finished + ": " + result))));
                Play(2);
            }

            for (var i = 0; i < 3; i++)
            {
                AdvertisementManager.ShowRewardedVideo((result, type, amount) =>
                    Debug.Log("Game: rewarded video: " + result + ", " + amount + " " + type));
                Play(2);
            }

            ads.GetComponent<ConsentEventController>().ShowConsentWindow();
            Debug.Log("Game: consent window asked of every ad network");
            Debug.Log("Game: ad button shown: " + adButton.activeSelf);

            Play(4);
        }

        /// <summary>
        /// Creates T on the object, along with any required components and an empty list in each
        /// null List field, then sets its fields from the JSON. Each key must name a public or
        /// [SerializeField] field of T or a base class, because FromJsonOverwrite looks it up with
        /// First, which throws when there is no match. Components added through RequireComponent
        /// get no values.
        /// </summary>
        static void Add<T>(GameObject gameObject, string inspector = "{}") where T : MonoBehaviour
        {
            JsonUtility.FromJsonOverwrite(inspector, gameObject.AddComponent<T>());
        }

        static void Post(string messageID, params (string key, object value)[] data)
        {
            var messageData = new Dictionary<string, object>();
            foreach (var (key, value) in data)
            {
                // When a key is given twice, its last value wins.
                messageData[key] = value;
            }

            MessageManager.main.PostNotification(messageID, null, data.Length == 0 ? null : messageData);
        }

        /// <summary>
        /// Plays frames of half a second.
        /// </summary>
        static void Play(int frames)
        {
            // Each frame adds half a second of engine time, so Play(2) is one second and a
            // WaitForSeconds(5) in a coroutine lasts ten frames.
            for (var i = 0; i < frames; i++)
            {
                Engine.PlayFrame(0.5f);
            }
        }
    }
}
