/*
 * Routes analytics messages to every registered analytics controller. In Start it subscribes one
 * observer per message ID on the shared MessageManager. Each observer reads typed values from the
 * message data, fills in defaults and calls the matching static Track method. That method returns
 * when no instance exists or when the inspector flag or list for the event is off; otherwise it
 * passes the call to each registered controller. Interstitial and rewarded counts go through flags
 * handled in Update, retention days are checked by a coroutine ten seconds after Start, and
 * counters and dates persist in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dorderel
{
    [DisallowMultipleComponent]
    public class AnalyticsManager : MonoBehaviour
    {
        #region Consts
        /// <summary>
        /// Message IDs the observers subscribe under; posting one of these to MessageManager.main
        /// is what drives tracking here.
        /// </summary>
        public const string TrackBaseMessageID = "AnalyticsManager.TrackBase";

        public const string TrackScreenMessageID = "AnalyticsManager.TrackScreen";

        public const string TrackLoginMessageID = "AnalyticsManager.TrackLogin";
        public const string TrackInviteMessageID = "AnalyticsManager.TrackInvite";
        public const string TrackShareMessageID = "AnalyticsManager.TrackShare";

        public const string TrackLevelProgressionMessageID = "AnalyticsManager.TrackLevelProgression";
        public const string TrackMovesAddedMessageID = "AnalyticsManager.TrackMovesAdded";

        public const string TrackRateMessageID = "AnalyticsManager.TrackRate";
        public const string TrackShowRatePopupMessageID = "AnalyticsManager.TrackShowRatePopup";

        public const string TrackIAPMessageID = "AnalyticsManager.TrackIAP";
        public const string TrackInterstitialMessageID = "AnalyticsManager.TrackInterstitial";
        public const string TrackRewardedVideoMessageID = "AnalyticsManager.TrackRewardedVideo";

        public const string TrackObtainedCoinsMessageID = "AnalyticsManager.TrackObtainedCoins";
        #endregion

        #region Members
        /// <summary>
        /// Built by a field initializer, so a controller on the same GameObject can register from
        /// its own Awake whichever component's Awake Unity runs first. Duplicates are not filtered:
        /// a controller registered twice gets every event twice.
        /// </summary>
        private List<IAnalyticsController> _analyticsControllers = new List<IAnalyticsController>();
        /// <summary>
        /// Set in Awake; every static Track method reaches flags and controllers through it and
        /// does nothing while it is null.
        /// </summary>
        private static AnalyticsManager _instance;

        /// <summary>
        /// Days after the first launch at which a retention event fires, read only by
        /// CheckRetentionTracking.
        /// </summary>
        [Header("Retention Tracking")]
        [SerializeField] List<int> dayToTrackRetention;

        [Header("Screen Tracking")]
        [SerializeField] bool homeScreen; // Track if the player has pressed the start button

        [Header("Social Network Tracking")]
        [SerializeField] bool login; // Track if the player logs into social network
        [SerializeField] bool share; // Track if the player has shared in social network
        [SerializeField] bool invite; // Track if the player has invited their friends via social network

        [Header("Game Platform")]
        [SerializeField] bool rate; // Track If the rate was requested or the app has been rated
        
        [Header("In Game")]
        [SerializeField] List<int> levelsToTrack; // Track when the player finish a level
        [SerializeField] bool movesAdded; // Track if the player has received extra movements per reward video
        [SerializeField] bool coinsAdded; // Track if the player has received extra tickets by reward video
        
        [Header("IAP")]
        [SerializeField] bool IAP; // Track if the player has bought any product

        [Header("Ads")]
        [SerializeField] List<int> numberOfInterstitialsToTrack; // Track when the player has received a number of interstitals
        [SerializeField] List<int> numberOfRewardedToTrack; // Track when the player has received a number of rewarded videos
        #endregion

        #region Internal Observers
        /// <summary>
        /// Kept in fields so OnDestroy can remove the same delegate instances that Start added.
        /// </summary>
        private MessageObserver baseObserver;
        private MessageObserver homeObserver;
        private MessageObserver loginObserver;
        private MessageObserver shareObserver;
        private MessageObserver inviteObserver;
        private MessageObserver rateObserver;
        private MessageObserver levelProgressionObserver;
        private MessageObserver movesAddedObserver;
        private MessageObserver coinsAddedObserver;
        private MessageObserver iapObserver;
        private MessageObserver interstitialObserver;
        private MessageObserver rewardedObserver;

        /// <summary>
        /// Raised by the static ad methods and cleared in Update, so counting and dispatch run on
        /// the main thread during the next Update.
        /// </summary>
        private bool mustTrackInterstitial = false;
        private bool mustTrackRewarded = false;
        #endregion

        #region Accessors
        public static AnalyticsManager Instance { get { return _instance; } }
        #endregion

        #region MonoBehaviour
        void Awake()
        {
            // A second manager destroys its whole GameObject, controllers on it included, so
            // static calls keep reaching the first instance.
            if ( (_instance != null) && (_instance != this) )
            {
                Destroy( this.gameObject );
                return;
            }
            _instance = this;
        }

        void Start()
        {
            // Started before subscribing, so the ten-second retention wait begins when the
            // component starts.
            StartCoroutine( CheckRetentionTracking() );

            baseObserver = delegate( Message message ) {
                if (message.ID != TrackBaseMessageID)
                    return;

                TrackBase();

            };
            MessageManager.main.AddObserver( TrackBaseMessageID, baseObserver );
            
            homeObserver = delegate( Message message ) {

                if (message.ID != TrackScreenMessageID)
                    return;

                // Fallback when the message has no data or no "screenName" key; a value that is
                // not a string turns into null through the as cast and is passed on as null.
                string screenName = "ScreenName";

                if ((message.data != null) && (message.data.ContainsKey("screenName")))
                {
                    screenName = message.data["screenName"] as string;
                }

                TrackScreen( screenName );

            };
            MessageManager.main.AddObserver( TrackScreenMessageID, homeObserver );

            loginObserver = delegate( Message message ) {

                if (message.ID != TrackLoginMessageID)
                    return;

                // Login falls back to "Facebook", while share and invite fall back to
                // "SocialNetwork".
                string snName = "Facebook";

                if ((message.data != null) && (message.data.ContainsKey("socialNetwork")))
                {
                    snName = message.data["socialNetwork"] as string;
                }

                TrackLogin( snName );

            };
            MessageManager.main.AddObserver( TrackLoginMessageID, loginObserver );

            shareObserver = delegate( Message message ) {

                if (message.ID != TrackShareMessageID)
                    return;

                string socialNetwork = "SocialNetwork";

                if ((message.data != null) && (message.data.ContainsKey("socialNetwork")))
                {
                    socialNetwork = message.data["socialNetwork"] as string;
                }

                TrackShare( socialNetwork );
                
            };
            MessageManager.main.AddObserver( TrackShareMessageID, shareObserver );

            inviteObserver = delegate( Message message ) {

                if (message.ID != TrackInviteMessageID)
                    return;

                string socialNetwork = null;
                int amount = 1;

                if ((message.data != null) && (message.data.ContainsKey("socialNetwork")))
                {
                    socialNetwork = message.data["socialNetwork"] as string;
                }
                // Covers both a missing key and a non-string value, since the as cast yields null
                // for either.
                socialNetwork = socialNetwork ?? "SocialNetwork"; // if socialNetwork is null then set "SocialNetwork"

                if ((message.data != null) && (message.data.ContainsKey("amount")))
                {
                    // Unboxing cast: the stored value must be a boxed int, or this line throws
                    // InvalidCastException.
                    amount = (int)message.data["amount"];
                }
                
                TrackInvite( amount, socialNetwork );
                
            };
            MessageManager.main.AddObserver( TrackInviteMessageID, inviteObserver );

            rateObserver = delegate( Message message ) {

                if (message.ID != TrackRateMessageID)
                    return;

                string origin = "Rate";
                if ((message.data != null) && (message.data.ContainsKey("origin")))
                {
                    origin = message.data["origin"] as string;
                }

                TrackRate( origin );
                
            };
            MessageManager.main.AddObserver( TrackRateMessageID, rateObserver );

            levelProgressionObserver = delegate( Message message ) {

                if (message.ID != TrackLevelProgressionMessageID)
                    return;

                // With no data at all the event is dropped rather than tracked as level 0.
                if (message.data == null)
                    return;

                if (levelsToTrack == null)
                    return;

                int level = 0;

                if ((message.data != null) && (message.data.ContainsKey("level")))
                {
                    try
                    {
                        // A value not boxed as int, such as a long or a string, throws; the catch
                        // logs a warning and level stays 0, which is then tracked only if 0 is in
                        // levelsToTrack.
                        level = (int)message.data["level"];
                    }
                    catch
                    {
                        Debug.LogWarning("AnalyticsManager.TrackLevelProgression: Incorrect level format");
                    }
                }

                // TrackLevelProgression repeats this membership test, so a level must be listed
                // whichever path calls it.
                if (levelsToTrack.Contains(level))
                {
                    TrackLevelProgression( level );
                }
                
            };
            MessageManager.main.AddObserver( TrackLevelProgressionMessageID, levelProgressionObserver );

            movesAddedObserver = delegate( Message message ) {

                if (message.ID != TrackMovesAddedMessageID)
                    return;

                TrackMovesAdded();

            };
            MessageManager.main.AddObserver( TrackMovesAddedMessageID, movesAddedObserver );

            coinsAddedObserver = delegate( Message message ) {

                if (message.ID != TrackObtainedCoinsMessageID)
                    return;

                if (message.data == null)
                    return;

                object origin;
                // Origin is required and nothing is tracked without it; coins is optional.
                if ( !message.data.TryGetValue("origin", out origin) )
                    return;

                object coins;
                message.data.TryGetValue("coins", out coins);

                string originName = origin as string;
                if ( null == originName )
                    return;

                int coinCount = 0;
                try
                {
                    // A missing coins key leaves coins null and the cast throws, as does a value
                    // not boxed as int; either way a warning is logged and zero coins are tracked,
                    // e.g. data holding only origin "Shop" tracks ("Shop", 0).
                    coinCount = (int)coins;
                }
                catch
                {
                    Debug.LogWarning("AnalyticsManager.TrackObtainedCoins: Incorrect obtained coins format");
                }

                TrackObtainedCoins( originName, coinCount );
                
            };
            MessageManager.main.AddObserver( TrackObtainedCoinsMessageID, coinsAddedObserver );

            iapObserver = delegate( Message message ) {

                if (message.ID != TrackIAPMessageID)
                    return;

                if (message.data == null)
                    return;

                object bundleID;
                if ( !message.data.TryGetValue("bundleID", out bundleID) )
                    return;

                object price;
                message.data.TryGetValue("price", out price);

                object currency;
                message.data.TryGetValue("currency", out currency);

                string bundleName = bundleID as string;
                if ( null == bundleName )
                    return;

                float priceAmount = 0f;
                try
                {
                    // Price must be boxed as float; a double such as 0.99 without the f suffix, or
                    // an int, fails the unboxing and is tracked as 0 with a warning.
                    priceAmount = (float)price;
                }
                catch
                {
                    Debug.LogWarning("AnalyticsManager.TrackIAP: Incorrect price format");
                }
                
                // "$$" is passed when the message carries no currency or a non-string one.
                string currencyCode = currency as string;
                if ( null == currencyCode )
                    currencyCode = "$$";

                TrackIAP( bundleName, priceAmount, currencyCode );

            };
            MessageManager.main.AddObserver( TrackIAPMessageID, iapObserver );

            interstitialObserver = delegate( Message message ) {

                if (message.ID != TrackInterstitialMessageID)
                    return;

                // Only raises the pending flag; the message data is not read.
                TrackInterstitial();

            };
            MessageManager.main.AddObserver( TrackInterstitialMessageID, interstitialObserver );

            rewardedObserver = delegate( Message message ) {

                if (message.ID != TrackRewardedVideoMessageID)
                    return;

                TrackRewardedVideo();
                
            };
            MessageManager.main.AddObserver( TrackRewardedVideoMessageID, rewardedObserver );
        }

        void Update()
        {
            // According to the Unity documentation it says:
            // "Calling Analytics.CustomEvent from a thread other than Unity's main thread does not work."
            // So I have separated the tracking events (Interstital, Rewarded) into update (main thread)
            if (mustTrackInterstitial)
            {
                // Cleared before dispatch, so one raised flag yields one counter increment however
                // many messages arrived since the last Update.
                mustTrackInterstitial = false;
                TrackInterstitial_();
            }

            if (mustTrackRewarded)
            {
                mustTrackRewarded = false;
                TrackRewarded_();
            }
        }

        void OnDestroy()
        {
            // The MessageManager is static and outlives this component, so removing the delegates
            // stops posts from reaching a destroyed manager.
            MessageManager.main.RemoveObserver( TrackBaseMessageID, baseObserver );
            MessageManager.main.RemoveObserver( TrackScreenMessageID, homeObserver );
            MessageManager.main.RemoveObserver( TrackLoginMessageID, loginObserver );
            MessageManager.main.RemoveObserver( TrackShareMessageID, shareObserver );
            MessageManager.main.RemoveObserver( TrackInviteMessageID, inviteObserver );
            MessageManager.main.RemoveObserver( TrackRateMessageID, rateObserver );
            MessageManager.main.RemoveObserver( TrackLevelProgressionMessageID, levelProgressionObserver );
            MessageManager.main.RemoveObserver( TrackMovesAddedMessageID, movesAddedObserver );
            MessageManager.main.RemoveObserver( TrackObtainedCoinsMessageID, coinsAddedObserver );
            MessageManager.main.RemoveObserver( TrackIAPMessageID, iapObserver );
            MessageManager.main.RemoveObserver( TrackInterstitialMessageID, interstitialObserver );
            MessageManager.main.RemoveObserver( TrackRewardedVideoMessageID, rewardedObserver );
        }
        #endregion

        /// <summary>
        /// Appends without checks; registration order is the order in which controllers receive
        /// each event.
        /// </summary>
        public void RegisterAnalyticsController(IAnalyticsController controller)
        {
            _analyticsControllers.Add(controller);
        }

        #region Public Track Functions
        /// <summary>
        /// The only Track method not gated by an inspector flag or list.
        /// </summary>
        public static void TrackBase()
        {
            if (_instance == null)
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackBase();
            }
        }
        /// <summary>
        /// Track if the player has pressed the start button
        /// </summary>
        /// <param name="screenName"></param>
        public static void TrackScreen(string screenName)
        {
            if (_instance == null)
                return;

            // Inspector toggle; when off, screen events stop here before any controller sees them.
            if ( !_instance.homeScreen )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackScreen(screenName);
            }
        }

        /// <summary>
        /// Track if the player logs into social network
        /// </summary>
        public static void TrackLogin(string socialNetwork)
        {
            if (_instance == null)
                return;

            if ( !_instance.login )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackLogin(socialNetwork);
            }
        }

        public static void TrackInvite(int amount, string socialNetwork)
        {
            if (_instance == null)
                return;

            if ( !_instance.invite )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackInvite(amount, socialNetwork);
            }
        }

        /// <summary>
        /// Track if the player has shared in social network
        /// </summary>
        public static void TrackShare(string socialNetwork)
        {
            if (_instance == null)
                return;

            if ( !_instance.share )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackShare(socialNetwork);
            }
        }
        #endregion

        #region In Game
        /// <summary>
        /// Track when the player finish a level
        /// </summary>
        public static void TrackLevelProgression(int currentLevel)
        {
            if (_instance == null)
                return;

            // Needs a non-empty list; the loop breaks at the first matching entry, so a level
            // listed twice still dispatches once.
            if (_instance.levelsToTrack.Count <= 0)
                return;

            foreach (int lvl in _instance.levelsToTrack)
            {
                if ( currentLevel == lvl )
                {
                    foreach (IAnalyticsController controller in _instance._analyticsControllers)
                    {
                        controller.TrackLevelProgression(currentLevel);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Track if the player has received extra movements per reward video
        /// </summary>
        public static void TrackMovesAdded()
        {
            if (_instance == null)
                return;

            if ( !_instance.movesAdded )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackMovesAdded();
            }
        }

        public static void TrackObtainedCoins(string origin, int coins)
        {
            if (_instance == null)
                return;

            if ( !_instance.coinsAdded )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackObtainedCoins(origin, coins);
            }
        }
        #endregion

        #region Game Platform
        /// <summary>
        /// Track if the rate was requested or the app has been rated
        /// </summary>
        public static void TrackRate(string origin)
        {
            if (_instance == null)
                return;

            // The same rate flag gates both TrackRate and TrackShowRatePopup.
            if ( !_instance.rate )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackRate(origin);
            }
        }
        
        public static void TrackShowRatePopup(string origin)
        {
            if (_instance == null)
                return;

            if ( !_instance.rate )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackShowRatePopup(origin);
            }
        }
        #endregion

        #region IAP
        /// <summary>
        /// Track if the player has bought any product
        /// </summary>
        public static void TrackIAP(string bundleID, float price, string currency)
        {
            if (_instance == null)
                return;

            if ( !_instance.IAP )
                return;

            foreach (IAnalyticsController controller in _instance._analyticsControllers)
            {
                controller.TrackIAP(bundleID, price, currency);
            }
        }
        #endregion

        #region Ads
        /// <summary>
        /// Track when the player has received a number of interstitals
        /// </summary>
        public static void TrackInterstitial()
        {
            if (_instance == null)
                return;

            if (_instance.numberOfInterstitialsToTrack.Count <= 0)
                return;

            // Dispatch is deferred to Update; two calls before the next Update set the flag twice
            // but add one to the count.
            _instance.mustTrackInterstitial = true;
        }

        private void TrackInterstitial_()
        {
            // Lifetime count across sessions, stored in PlayerPrefs and incremented before
            // comparison, so the first interstitial ever counts as 1.
            int currentInterstitial = PlayerPrefs.GetInt("Analyticas_1U_Interstitials", 0);
            currentInterstitial += 1;

            foreach (int count in _instance.numberOfInterstitialsToTrack)
            {
                // Release builds compare with the entries as given, debug builds with each entry
                // divided by 10 using integer division. For a list {5, 10}, release fires at the
                // 5th and 10th interstitials; debug fires at the 1st (10/10) and never for 5,
                // because 5/10 is 0 and the count starts at 1.
                if (currentInterstitial == (Debug.isDebugBuild ? count / 10 : count))
                {
                    Debug.Log("1U: Interstitial Event " + count);

                    foreach (IAnalyticsController controller in _instance._analyticsControllers)
                    {
                        // Controllers receive the configured entry rather than the current count,
                        // so the debug case above reports 10.
                        controller.TrackInterstitial( count );
                    }
                    break;
                }
            }

            // The counter is written on every call, whether or not an entry matched.
            PlayerPrefs.SetInt("Analyticas_1U_Interstitials", currentInterstitial);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Track when the player has received a number of rewarded videos
        /// </summary>
        public static void TrackRewardedVideo()
        {
            if (_instance == null)
                return;

            if (_instance.numberOfRewardedToTrack.Count <= 0)
                return;

            _instance.mustTrackRewarded = true;
        }

        private void TrackRewarded_()
        {
            // Same scheme as TrackInterstitial_, with its own PlayerPrefs key and the rewarded
            // list.
            int currentRewarded = PlayerPrefs.GetInt("Analyticas_1U_Rewarded", 0);
            currentRewarded += 1;

            foreach (int count in _instance.numberOfRewardedToTrack)
            {
                if (currentRewarded == (Debug.isDebugBuild ? count / 10 : count))
                {
                    Debug.Log("1U: Rewarded Event " + count);

                    foreach (IAnalyticsController controller in _instance._analyticsControllers)
                    {
                        controller.TrackRewardedVideo( count );
                    }
                    break;
                }
            }

            PlayerPrefs.SetInt("Analyticas_1U_Rewarded", currentRewarded);
            PlayerPrefs.Save();
        }
        #endregion

        #region Retention
        private void TrackRetentionDay(int day)
        {
            // Day 7 gives "Retention_Day_7", sent through each controller's generic TrackEvent
            // with a count of 1.
            string eventName = "Retention_Day_" + day;
            foreach (IAnalyticsController controller in _analyticsControllers)
            {
                controller.TrackEvent( eventName, 1, null );
            }
        }

        IEnumerator CheckRetentionTracking()
        {
            // If the GameObject is destroyed within these ten seconds, no retention check runs on
            // this launch.
            yield return new WaitForSeconds(10f);

            try
            {
                // Zero means no earlier launch has completed this block; it becomes 1 after the
                // loop.
                int firstStartRetention = PlayerPrefs.GetInt("FirstStartRetention", 0);
                
                foreach (int day in dayToTrackRetention)
                {
                    string keyRetention = "RetentionDay" + day;
                    string date = PlayerPrefs.GetString(keyRetention, string.Empty);

                    if (firstStartRetention == 0)
                    {
                        // On the first launch each configured day gets a due date: today plus that
                        // many days, formatted yyyy-MM-dd.
                        PlayerPrefs.SetString(keyRetention, DateTime.Now.AddDays(day).ToString("yyyy-MM-dd"));
                    }
                    else if (!string.IsNullOrEmpty(date))
                    {
                        // Zero-padded yyyy-MM-dd strings sort ordinally in date order, so this
                        // tests whether today is on or after the due date. With days {1, 7} saved
                        // on first-launch day D, a launch on D+8 fires day 1 only and deletes its
                        // key, and the next launch fires day 7.
                        if (string.Compare(DateTime.Now.ToString("yyyy-MM-dd"), date, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Debug.Log("1U: Retention Event Day " + day);

                            // With the key gone the stored date reads as empty on later launches,
                            // so the same day never fires twice.
                            PlayerPrefs.DeleteKey(keyRetention);
                            PlayerPrefs.Save();

                            TrackRetentionDay(day);

                            break; // To avoid the loop to not track other days
                        }
                    }
                }

                // Set only after every date is stored; an exception before here leaves it at 0,
                // and the next launch writes fresh dates.
                if (firstStartRetention == 0)
                {
                    PlayerPrefs.SetInt("FirstStartRetention", 1);
                }
                
                PlayerPrefs.Save();
            }
            catch ( System.Exception e)
            {
                // Any exception ends the check after logging only its message.
                Debug.Log(e.Message);
            }
        }
        #endregion
    }
}
