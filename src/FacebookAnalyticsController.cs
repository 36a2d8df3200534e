/*
 * Sends analytics calls to the Facebook SDK's app-event logging. In Awake it registers with the
 * AnalyticsManager on the same GameObject and starts the SDK: when the SDK is not yet initialized,
 * it calls Init with ActivateApp as the completion callback, and otherwise it calls ActivateApp at
 * once. Each tracking method logs a fixed event name, mostly with a value of 1; TrackBase logs
 * nothing and purchases go through LogPurchase.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

[RequireComponent(typeof(Dorderel.AnalyticsManager))]
public class FacebookAnalyticsController : MonoBehaviour, Dorderel.IAnalyticsController
{
    private void Awake()
    {
        var analyticsManager = gameObject.GetComponent<Dorderel.AnalyticsManager>();
        analyticsManager.RegisterAnalyticsController(this);

        if (!FB.IsInitialized)
        {
            FB.Init(FB.ActivateApp, OnHideUnity);

            Debug.Log("Initialize Facebook from Analytics");
        }
        else
        {
            FB.ActivateApp();
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    public void TrackEvent(string eventName, int numToSum, Dictionary<string, object> eventParams)
    {
        FB.LogAppEvent(eventName, numToSum, eventParams);
    }

    public void TrackBase()
    {
        
    }

    public void TrackScreen(string screenName)
    {
        FB.LogAppEvent(screenName, 1f, null);
    }

    public void TrackLogin(string socialNetwork)
    {
        FB.LogAppEvent("Login", 1f, null);
    }

    public void TrackInvite(int amount, string socialNetwork)
    {
        // The invite count becomes the event value, so five invites log one event with value 5.
        FB.LogAppEvent("Friends_Invited", amount, null);
    }

    public void TrackShare(string socialNetwork)
    {
        FB.LogAppEvent("Share", 1f, null);
    }

    public void TrackLevelProgression(int currentLevel)
    {
        // The level is part of the event name, so level 12 logs its own event "Progress_Level_12".
        FB.LogAppEvent("Progress_Level_" + currentLevel, 1f, null);
    }

    public void TrackMovesAdded()
    {
        FB.LogAppEvent("Moves_Added", 1f, null);
    }

    public void TrackObtainedCoins(string origin, int coins)
    {
        Dictionary<string, object> extraParams = new Dictionary<string, object>();
        extraParams.Add("origin", origin);
        extraParams.Add("coins", coins);

        // Origin and coin count are sent as parameters, and the event value stays 1 whatever the
        // coin count.
        FB.LogAppEvent("Coins_Added", 1, extraParams);
    }

    public void TrackRate(string origin)
    {
        FB.LogAppEvent("fb_mobile_rate", 1f, null);
    }
    
    public void TrackShowRatePopup(string origin)
    {
        FB.LogAppEvent("Rate_Popup", 1f, null);
    }

    public void TrackIAP(string bundleID, float price, string currency)
    {
        FB.LogPurchase(price, currency);
    }

    public void TrackInterstitial(int numAds)
    {
        FB.LogAppEvent("Ads_Interstitial_" + numAds, 1f, null);
    }

    public void TrackRewardedVideo(int numAds)
    {
        FB.LogAppEvent("Ads_Rewarded_" + numAds, 1f, null);
    }
}
