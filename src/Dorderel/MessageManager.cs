/*
 * Keeps one process-wide table from message ID to a multicast observer delegate and delivers each
 * posted message synchronously to the observers under its ID. Observers are combined and removed
 * with delegate + and -, and a post reaches them in the order they were added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorderel
{   
    public class MessageManager
    {   
        private static MessageManager _main = new MessageManager();
        private Dictionary<string, MessageObserver> observers;
        
        //* Constructor
        public MessageManager()
        {
            observers = new Dictionary<string, MessageObserver>();
        }
        
        public static MessageManager main { get { return _main; } }
        
        /// <summary>
        /// Adding the same delegate twice makes it run twice on each post.
        /// </summary>
        public void AddObserver(string messageID, MessageObserver messageObserver)
        {            
            if (observers.ContainsKey(messageID))
            {
                observers[messageID] = observers[messageID] + messageObserver;
            }
            else
            {
                observers[messageID] = messageObserver;
            }       
        }
        
        public void RemoveObserver(string messageID, MessageObserver messageObserver)
        {         
            if (observers != null && observers.ContainsKey(messageID))
            {
                // Removing the last observer leaves a null value under the ID instead of deleting
                // the key; PostNotification checks for that null before invoking.
                observers[messageID] = observers[messageID] - messageObserver;
            }
        }

        public void PostNotification(Message message)
        {
            Debug.Log("MessageManager:Posting Notification [" + message.ID + "]");

            if (observers.ContainsKey(message.ID) && observers[message.ID] != null)
            {    
                Debug.Log("MessageManager:Notification posted!");
                observers[message.ID](message);
            }   
        }

        public void PostNotification(string messageID, Object messageSender = null, IDictionary<string, object> messageData = null)
        {
            // Null or empty IDs are ignored; the sender is held through a WeakReference, so the
            // message does not keep it alive.
            if (messageID == null || messageID == string.Empty) { return; }

            Message newMessage = new Message() {
                ID = messageID,
                data = messageData,
                sender = new System.WeakReference(messageSender),
            };             

            PostNotification(newMessage);
        }
    }
}
