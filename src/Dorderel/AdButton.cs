using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Dorderel
{
    public class AdButton : MonoBehaviour
    {
        void Start()
        {
            AdvertisementManager.Instance.StartCoroutine(CheckAvailable());
        }

        /// <summary>
        /// Polls every 0.2 seconds and toggles its own GameObject; the poll runs on the
        /// AdvertisementManager, which stays active, so the button shows again once an ad is
        /// ready, and it ends when the button is destroyed.
        /// </summary>
        IEnumerator CheckAvailable()
        {
            while (this != null)
            {
                gameObject.SetActive(AdvertisementManager.IsInterstitialReady());
                yield return new WaitForSeconds(0.2f);
            }
        }
    }
}
