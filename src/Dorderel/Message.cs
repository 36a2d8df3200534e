/*
 * Carries one notification: an ID, an optional key-value payload and a weak reference to its
 * sender.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorderel
{   
    public class Message
    {            
        public string ID { get; set; }             
        public IDictionary<string, object> data { get; set; }
        public System.WeakReference sender { get; set; }
    }
}
