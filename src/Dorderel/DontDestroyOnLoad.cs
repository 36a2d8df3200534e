/*
 * Keeps this component's GameObject alive across scene loads, starting from its Start.
 */
using UnityEngine;

namespace Dorderel
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        void Start()
        {
            GameObject.DontDestroyOnLoad(this);
        }
    }
}
