// Stand-in for the Facebook SDK for Unity (Facebook.Unity), an analytics service that can't be had
// here: the members that FacebookAnalyticsController calls. Each app event and purchase is written
// as one line to standard output, so what reaches Facebook can be read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete, Action<bool> onHideUnity)
        {
            IsInitialized = true;
            onInitComplete();
        }

        public static void ActivateApp()
        {
        }

        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
            var details = parameters == null ? "" : string.Concat(parameters.Select(p => " " + p.Key + "=" + p.Value));
            Debug.Log("Facebook event: " + logEvent + " " + valueToSum + details);
        }

        public static void LogPurchase(float logPurchase, string currency) =>
            Debug.Log("Facebook purchase: " + logPurchase + " " + currency);
    }
}
