/*
 * Acts as the single entry point that sends ad requests to the IAdManager providers added to the
 * same GameObject, which register in their own Awake in Order position or as the one fallback.
 * Callers use the static methods or post ShowInterstitial/ShowRewarded messages through
 * MessageManager. A show call checks the enable flags and, for interstitials, a level rule. It
 * then tries the providers in rotation from a stored start index and the fallback last, and posts
 * pause-music before and unpause-music and analytics after. A wrapper callback runs ahead of the
 * caller's callback. After each attempt the start index moves on as MediationType says.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Dorderel
{
    [DisallowMultipleComponent]
    public class AdvertisementManager : MonoBehaviour
    {
        /// <summary>
        /// Observers compare message.ID with these strings, so senders must use them exactly.
        /// </summary>
        public const string ShowInterstitialMessageID = "AdvertisementManager.ShowInterstitial";
        public const string ShowRewardedMessageID = "AdvertisementManager.ShowRewarded";
        public const string PauseMusicMessageID = "AdvertisementManager.PauseMusic";
        public const string UnpauseMusicMessageID = "AdvertisementManager.UnpauseMusic";
        public const string RewardedAdDidCompleteWithReward =
            "AdvertisementManager.RewardedAdDidCompleteWithReward";

        public const string GDPR_UserConsent = "AdvertisementManager.UserConsent";
        /// <summary>
        /// Set by the first instance to wake. Every static method except ShowConsentWindow returns
        /// false while it is null.
        /// </summary>
        private static AdvertisementManager _instance;

        public static AdvertisementManager Instance => _instance;

        [SerializeField] private bool enableInterstitial = true;

        /// <summary>
        /// Used only when the primes selector is off: an interstitial is allowed when the level
        /// passed in is greater than this.
        /// </summary>
        [SerializeField, Tooltip("Si se usa el método de números primos, este número indica el número de niveles jugados (se incrementa cada vez que se llama a la función ShowInterstitial). " +
            "Si no se usa el método de números primos, este número indica el primer nivel a partir del cual se mostrarán anuncios.")] 
        private int level;

        [Header("Add components that comply with the IAdManager interface.")] [Header(
            "Assign an order to each IAdManager, beginning with 0.")] [Header(
            "If one IAdManager must be used as fallback, assign Order = -1.")]
        [SerializeField]
        private MediationType mediationType;

        [SerializeField] private bool usePrimesSelector = true;

        /// <summary>
        /// Kept in Order sequence by the inserts in RegisterAdManager.
        /// </summary>
        private List<IAdManager> _adManagers = new List<IAdManager>();

        /// <summary>
        /// Interstitials and rewarded videos each keep their own rotation index.
        /// </summary>
        private int nextIndexForInterstitial;
        private int nextIndexForRewarded;

        [SerializeField] private bool enableRewardedVideo = true;

        /// <summary>
        /// Only one fallback slot exists; a later negative-order registration replaces an earlier
        /// one.
        /// </summary>
        private IAdManager fallbackManager;
        private bool isDebugBuild;

        private MessageObserver showInterstitialMessageObserver;
        private MessageObserver showRewardedMessageObserver;

        public bool EnableInterstitial => enableInterstitial;

        public bool UsePrimesSelector => usePrimesSelector;

        public int Level => level;

        public bool EnableRewardedVideo => enableRewardedVideo;

        void Awake()
        {
            // A second instance destroys its whole GameObject, and with it any providers attached
            // there.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            isDebugBuild = Debug.isDebugBuild;
        }

        void OnEnable()
        {
            showInterstitialMessageObserver = new MessageObserver(delegate(Message message)
            {
                if (message.ID != ShowInterstitialMessageID)
                {
                    return;
                }

                InterstitialCallback resultCallback = null;
                var currentLevel = 0;
                // Both data entries are optional. With `as`, a wrong-type callback becomes null,
                // and a missing level stays 0.
                if (message.data != null && message.data.ContainsKey("callback"))
                {
                    resultCallback = message.data["callback"] as InterstitialCallback;
                }

                if (message.data != null && message.data.ContainsKey("level"))
                {
                    currentLevel = (int) message.data["level"];
                }

                ShowInterstitial(currentLevel, resultCallback);
            });
            // The observers are kept in fields so that OnDisable removes the same delegate objects
            // that were added here. Each enable creates new ones.
            MessageManager.main.AddObserver(ShowInterstitialMessageID, showInterstitialMessageObserver);

            showRewardedMessageObserver = new MessageObserver(delegate(Message message)
            {
                if (message.ID != ShowRewardedMessageID)
                {
                    return;
                }

                RewardedAdCallback resultCallback = null;
                if (message.data != null && message.data.ContainsKey("callback"))
                {
                    resultCallback = message.data["callback"] as RewardedAdCallback;
                }

                ShowRewardedVideo(resultCallback);
            });
            MessageManager.main.AddObserver(ShowRewardedMessageID, showRewardedMessageObserver);
        }

        void OnDisable()
        {
            MessageManager.main.RemoveObserver(ShowInterstitialMessageID, showInterstitialMessageObserver);
            MessageManager.main.RemoveObserver(ShowRewardedMessageID, showRewardedMessageObserver);
        }

        public void RegisterAdManager(IAdManager adManager)
        {
            // The order is clamped to the list length so Insert can't go out of range. For
            // example, order 2 on an empty list goes to index 0, and a later order-0 provider is
            // then inserted ahead of it.
            var i = adManager.Order;
            if (i > _adManagers.Count)
            {
                i = _adManagers.Count;
            }

            // Clamping only lowers values, so any negative order still reaches this branch.
            if (i < 0)
            {
                fallbackManager = adManager;
            }
            else
            {
                _adManagers.Insert(i, adManager);
            }
        }

        /// <summary>
        /// This only asks whether any provider has an ad ready, in any order; it changes no
        /// rotation state.
        /// </summary>
        public static bool IsInterstitialReady()
        {
            if ((_instance == null) || (!_instance.enableInterstitial))
            {
                return false;
            }

            foreach (var adManager in _instance._adManagers)
            {
                if (adManager.isInterstitialReady())
                {
                    return true;
                }
            }

            return IsFallbackManagerInterstitialReady();
        }

        private static bool IsFallbackManagerInterstitialReady()
        {
            if (_instance.fallbackManager == null)
            {
                return false;
            }

            return _instance.fallbackManager.isInterstitialReady();
        }

        /// <summary>
        /// Checks only the flag and the level rule, not whether any provider has an ad ready.
        /// </summary>
        public static bool WillShowInterstitial(int currentLevel)
        {
            if ((_instance == null) || (!_instance.enableInterstitial))
            {
                return false;
            }

            if (_instance.usePrimesSelector)
            {
                // Values of 3 or less count as prime. So level 0, 1, 2, 3, 5 or 7 shows nothing,
                // while 4, 6, 8 or 9 shows an interstitial.
                return !_instance.IsPrimeNumber(currentLevel); // Los interstitials se muestran al acabar niveles NO primos.
            }
            else
            {
                // For example, with Level 3, level 3 shows nothing and level 4 shows an ad.
                return (currentLevel > _instance.Level);
            }
        }

        public static bool ShowInterstitial(int currentLevel, InterstitialCallback callback)
        {
            if (!WillShowInterstitial(currentLevel))
            {
                return false;
            }

            // This runs for every result: Finished also posts interstitial analytics, and every
            // result restarts the music.
            var resultCallback = new InterstitialCallback(delegate(AdResult result)
            {
                if (result == AdResult.Finished)
                {
                    //Llamamos al sistema de analytics
                    MessageManager.main.PostNotification(AnalyticsManager.TrackInterstitialMessageID);
                }

                //Volvemos a poner la música
                MessageManager.main.PostNotification(UnpauseMusicMessageID);
            });

            // The wrapper runs first and the caller's delegate second; a null callback leaves just
            // the wrapper.
            resultCallback += callback;

            bool shown = false;
            int providerID = _instance.nextIndexForInterstitial;
            Debug.Log("DORDEREL: Interstitial from provider " + providerID);
            // There are at most Count tries. Starting at the stored index and wrapping to 0, with
            // three providers and start 2 the order tried is 2, 0, 1.
            for (var i = 0; i < _instance._adManagers.Count; i++)
            {
                if (providerID >= _instance._adManagers.Count)
                {
                    providerID = 0;
                }

                if (_instance._adManagers[providerID].isInterstitialReady())
                {
                    shown = true;
                    _instance._adManagers[providerID].ShowInterstitial(resultCallback);
                    // Pause is posted after the provider's Show call, and only when a provider
                    // reported ready.
                    MessageManager.main.PostNotification(PauseMusicMessageID); //Se pausa la música
                    break;
                }

                providerID++;
            }

            if (shown == false && IsFallbackManagerInterstitialReady())
            {
                _instance.fallbackManager.ShowInterstitial(resultCallback);
                MessageManager.main.PostNotification(PauseMusicMessageID); //Se pausa la música
                shown = true;
            }

            // The index moves whether or not an ad was shown. Sequential adds one to the previous
            // start index, not to the provider that served: from start 2 with three providers it
            // goes to 0.
            switch (_instance.mediationType)
            {
                case MediationType.FirstServed:
                    _instance.nextIndexForInterstitial = 0;
                    break;
                case MediationType.Sequential:
                    _instance.nextIndexForInterstitial++;
                    if (_instance.nextIndexForInterstitial >= _instance._adManagers.Count)
                    {
                        _instance.nextIndexForInterstitial = 0;
                    }

                    break;
                case MediationType.Random:
                    // The int overload excludes the upper bound, so the index is always below
                    // Count, or 0 when the list is empty.
                    _instance.nextIndexForInterstitial = UnityEngine.Random.Range(0, _instance._adManagers.Count);
                    break;
            }

            if (!shown)
            {
                // The failure goes through the wrapper before returning, so unpause-music is
                // posted even though pause never was.
                resultCallback.Invoke(AdResult.Failed);
            }

            return shown;
        }

        public static bool IsRewardedVideoReady()
        {
            if (_instance == null || (!_instance.EnableRewardedVideo))
            {
                return false;
            }

            foreach (var adManager in _instance._adManagers)
            {
                if (adManager.IsRewardedVideoReady())
                {
                    return true;
                }
            }

            return IsFallbackManagerRewardedVideoReady();
        }

        private static bool IsFallbackManagerRewardedVideoReady()
        {
            if (_instance.fallbackManager == null)
            {
                return false;
            }

            return _instance.fallbackManager.IsRewardedVideoReady();
        }


        /// <summary>
        /// Unlike interstitials, rewarded videos have no level rule; only the flag and the
        /// providers decide.
        /// </summary>
        public static bool ShowRewardedVideo(RewardedAdCallback callback)
        {
            if (_instance == null || (!_instance.enableRewardedVideo))
            {
                return false;
            }

            // Rewarded analytics are posted for every result, failures included.
            var resultCallback = new RewardedAdCallback(delegate(AdResult result, string type, double amount)
            {
                //Llamamos al sistema de analytics
                MessageManager.main.PostNotification(AnalyticsManager.TrackRewardedVideoMessageID);

                //Volvemos a poner la música
                MessageManager.main.PostNotification(UnpauseMusicMessageID);
            });

            resultCallback += callback;

            var shown = false;
            int providerID = _instance.nextIndexForRewarded;
            Debug.Log("DORDEREL: Rewarded Video from provider " + providerID);
            for (var i = 0; i < _instance._adManagers.Count; i++)
            {
                if (providerID >= _instance._adManagers.Count)
                {
                    providerID = 0;
                }

                if (_instance._adManagers[providerID].IsRewardedVideoReady())
                {
                    shown = true;
                    _instance._adManagers[providerID].ShowRewardedVideo(resultCallback);
                    MessageManager.main.PostNotification(PauseMusicMessageID); //Se pausa la música
                    break;
                }

                providerID++;
            }

            if (shown == false && IsFallbackManagerRewardedVideoReady())
            {
                _instance.fallbackManager.ShowRewardedVideo(resultCallback);
                MessageManager.main.PostNotification(PauseMusicMessageID); //Se pausa la música
                shown = true;
            }

            switch (_instance.mediationType)
            {
                case MediationType.FirstServed:
                    _instance.nextIndexForRewarded = 0;
                    break;
                case MediationType.Sequential:
                    _instance.nextIndexForRewarded++;
                    if (_instance.nextIndexForRewarded >= _instance._adManagers.Count)
                    {
                        _instance.nextIndexForRewarded = 0;
                    }

                    break;
                case MediationType.Random:
                    _instance.nextIndexForRewarded = UnityEngine.Random.Range(0, _instance._adManagers.Count);
                    break;
            }

            if (!shown)
            {
                // Debug builds report Finished with the placeholder reward, so reward paths can
                // run with no ad configured.
                resultCallback.Invoke(_instance.isDebugBuild ? AdResult.Finished : AdResult.NotReady,
                    "virtual_currency", 1);
            }

            return shown || _instance.isDebugBuild; // En modo debug, se debe dar igualmente recompensa al usuario cuando no hay ningún anuncio configurado.
        }

        /// <summary>
        /// Only the listed providers are asked; the fallback provider gets no consent request.
        /// </summary>
        public static void ShowConsentWindow()
        {
            foreach (var adManager in _instance._adManagers)
            {
                adManager.ShowConsentWindow();
            }
        }

        bool IsPrimeNumber(int number)
        {
            if (number <= 3)
            {
                return true;
            }

            // Rounding the root up makes perfect squares test their root. For 25 the loop reaches
            // 5 and finds 25 % 5 == 0, while 7 checks 2 and 3 and stays prime.
            var sqrtNumber = Mathf.CeilToInt(Mathf.Sqrt(number));
            for (var i = 2; i <= sqrtNumber; i++)
            {
                if (number % i == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Declared as MediationType in the inspector; each value picks a different next-index rule
        /// after every show attempt.
        /// </summary>
        enum MediationType
        {
            FirstServed = 0,
            Sequential = 1,
            Random = 2
        }
    }
}
