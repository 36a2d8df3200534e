using System;
using System.Collections.Generic;
using System.IO;
using Dorderel;
using UnityEngine;
using Xunit;

// The managers are singletons and the message bus is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorderel.Tests
{
    /// <summary>
    /// Plays Unity's part as the example does: creates a scene's objects inactive, sets their
    /// inspector values, activates them and plays frames; what they print is kept in Output. After
    /// the test the objects, the test's observers and the player prefs are gone.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        readonly List<GameObject> objects = new List<GameObject>();
        readonly List<(string, MessageObserver)> observers = new List<(string, MessageObserver)>();
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();

        protected SceneTest()
        {
            PlayerPrefs.DeleteAll();
            Debug.isDebugBuild = false;
            Application.platform = RuntimePlatform.Android;
            Engine.Offline = false;
            Engine.ClosesRewardedVideosEarly = false;
            Console.SetOut(output);
        }

        protected string Output => output.ToString();

        protected GameObject Inactive(string name)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            objects.Add(gameObject);
            return gameObject;
        }

        protected static T Add<T>(GameObject gameObject, string inspector = "{}") where T : MonoBehaviour
        {
            var component = gameObject.AddComponent<T>();
            JsonUtility.FromJsonOverwrite(inspector, component);
            return component;
        }

        /// <summary>
        /// An ads object holding an AdvertisementManager, inactive until the test has added its
        /// providers.
        /// </summary>
        protected GameObject Ads(string inspector = @"{""mediationType"": 1, ""usePrimesSelector"": false}")
        {
            var ads = Inactive("Ads");
            Add<AdvertisementManager>(ads, inspector);
            return ads;
        }

        protected GameObject Analytics(string inspector)
        {
            var analytics = Inactive("Analytics");
            Add<AnalyticsManager>(analytics, inspector);
            Add<FacebookAnalyticsController>(analytics);
            Add<FirebaseAnalyticsController>(analytics);
            analytics.SetActive(true);
            return analytics;
        }

        protected static void Post(string messageID, params (string key, object value)[] data)
        {
            var messageData = new Dictionary<string, object>();
            Array.ForEach(data, entry => messageData.Add(entry.key, entry.value));
            MessageManager.main.PostNotification(messageID, null, messageData);
        }

        protected int Count(string text) => Output.Split(text).Length - 1;

        protected static void Play(int frames, float seconds = 0.5f)
        {
            for (var i = 0; i < frames; i++)
            {
                Engine.PlayFrame(seconds);
            }
        }

        /// <summary>
        /// The IDs of the messages posted under the given IDs, in order.
        /// </summary>
        protected List<string> Observe(params string[] messageIDs)
        {
            var seen = new List<string>();
            foreach (var messageID in messageIDs)
            {
                MessageObserver observer = message => seen.Add(message.ID);
                MessageManager.main.AddObserver(messageID, observer);
                observers.Add((messageID, observer));
            }

            return seen;
        }

        public void Dispose()
        {
            objects.ForEach(UnityEngine.Object.Destroy);
            // What the SDKs left for the next frame goes now, to the destroyed objects' handlers.
            Engine.PlayFrame(0);
            observers.ForEach(o => MessageManager.main.RemoveObserver(o.Item1, o.Item2));
            PlayerPrefs.DeleteAll();
            Console.SetOut(console);
        }
    }
}
