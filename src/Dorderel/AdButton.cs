using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Dorderel
{
    public class AdButton : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(CheckAvailable());
        }

        /// <summary>
        /// Polls every 0.2 seconds and toggles its own GameObject; once inactive, the coroutine
        /// stops, so the button does not reactivate itself.
        /// </summary>
        IEnumerator CheckAvailable()
        {
            while (true)
            {
                gameObject.SetActive(AdvertisementManager.IsInterstitialReady());
                yield return new WaitForSeconds(0.2f);
            }
        }
    }
}
