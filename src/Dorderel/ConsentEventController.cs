/*
 * Forwards a consent-window request to AdvertisementManager, which passes it on to each listed
 * provider.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dorderel
{
    public class ConsentEventController : MonoBehaviour
    {
        public void ShowConsentWindow()
        {
            AdvertisementManager.ShowConsentWindow();
        }
    }
}
