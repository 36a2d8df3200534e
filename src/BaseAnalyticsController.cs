using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Dorderel.AnalyticsManager))]
public class BaseAnalyticsController : MonoBehaviour, Dorderel.IAnalyticsController
{
    /// <summary>
    /// Event names are the base strings; per-event suffixes are appended by the methods below.
    /// </summary>
    protected class Event
    {
        // Track that the user has launched the app
        public static string Base { get { return "Base"; } }

        // Track that the user has seen the home screen (Press Play Button)
        public static string Show { get { return "Show"; } }

        // Track to see if the player is correctly logged in a social network
        public static string Login { get { return "Login"; } }

        // Track that the player has invited friends via a social network
        public static string Invite { get { return "Invitation"; } }

        // Track that the player has shared in a social network
        public static string Share { get { return "Share"; } }

        // When the player reaches any level specified in LevelsToTrack array in the inspector
        public static string LevelCompleted { get { return "Level_Completed"; } }

        // When the player adds more moves through a reward video
        public static string AddMoves { get { return "Moves_Added"; } }

        // When the player sees the message that ask for the rate
        public static string RateShown { get { return "Rate_Shown"; } }

        // When the player doesn't agree with rate request and is redirected to the email management
        public static string RateDeclined { get { return "Rate_Declined"; } }

        // When the player agrees with the rate request
        public static string Rated { get { return "Rated"; } }

        // When a reward video has been received
        public static string VideoReward { get { return "Video_Reward"; } }

        // When an interstitial has been received
        public static string Interstitial { get { return "Interstitial"; } }

        // When the player has obtained ticket by a reward
        public static string CoinsAdded { get { return "Coins_Added"; } }

        // When any Product has been purchased
        public static string IAP { get { return "IAP"; } }
    }

    private void Awake()
    {
        // RequireComponent guarantees the manager exists, so registration cannot hit a null here.
        var analyticsManager = gameObject.GetComponent<Dorderel.AnalyticsManager>();
        analyticsManager.RegisterAnalyticsController(this);
    }

    public virtual void TrackBase()
    {
        TrackEvent( Event.Base, 1, null );
    }

    public virtual void TrackScreen(string screenName)
    {
        // Spaces become underscores so the name is one token, e.g. "Main Menu" gives
        // "Show_Main_Menu".
        TrackEvent( Event.Show + "_" + screenName.Replace(' ', '_'),
                    1, null);
    }

    public virtual void TrackLogin(string socialNetwork)
    {
        // These overloads use the TrackEvent default of 0 as the amount, not 1.
        TrackEvent( Event.Login + "_" + socialNetwork.Replace(' ', '_') );
    }
    
    public virtual void TrackInvite(int amount, string socialNetwork)
    {
        TrackEvent( Event.Invite + "_" + socialNetwork.Replace(' ', '_'), amount, null );
    }

    public virtual void TrackShare(string socialNetwork)
    {
        TrackEvent( Event.Share + "_" + socialNetwork.Replace(' ', '_') );
    }

    public virtual void TrackLevelProgression(int currentLevel)
    {
        TrackEvent( Event.LevelCompleted, currentLevel, null );
    }

    public virtual void TrackMovesAdded()
    {
        TrackEvent( Event.AddMoves );
    }

    public virtual void TrackObtainedCoins(string origin, int coins)
    {
        TrackEvent( Event.CoinsAdded, coins, null );
    }

    public virtual void TrackRate(string origin)
    {
        TrackEvent( Event.Rated );
    }
    
    public virtual void TrackShowRatePopup(string origin)
    {
        TrackEvent( Event.RateShown );
    }

    public virtual void TrackIAP(string bundleID, float price, string currency)
    {
        TrackEvent( Event.IAP );
    }

    public virtual void TrackInterstitial(int numAds)
    {
        TrackEvent( Event.Interstitial + "_" + numAds );
    }

    public virtual void TrackRewardedVideo(int numAds)
    {
        TrackEvent( Event.VideoReward + "_" + numAds );
    }

    /// <summary>
    /// Does nothing here; subclasses override it to send to a real backend.
    /// </summary>
    public virtual void TrackEvent(string eventName, int numToSum = 0, Dictionary<string, object> eventParams = null)
    {
        // Method for generic tracking events that needs a light structure
    }
}
