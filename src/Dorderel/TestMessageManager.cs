/*
 * Declares an empty class whose private constructor blocks creation from outside it.
 */
using UnityEngine;

namespace Dorderel
{   
    public class TestMessageManager
    {   
        private TestMessageManager() { }
    }
}
