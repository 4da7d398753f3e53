/*
 * A static message bus: every CustomMessage value gets a delegate slot, listeners are combined
 * onto it, and SendMessage invokes it with an optional sender. The component exists to run Update,
 * which counts down delayed messages and sends them once their time is up. All state is static and
 * shared by every instance. Initialize runs lazily from Awake, AddListener, the sender-less
 * SendMessage or Update. Exceptions raised while sending or removing are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Compares enum values with == and hashes each by its integer value.
    /// </summary>
    public struct CustomMessageComparer : IEqualityComparer<CustomMessage>
    {
        public bool Equals(CustomMessage x, CustomMessage y)
        {
            return x == y;
        }

        public int GetHashCode(CustomMessage obj)
        {
            return (int)obj;
        }
    }

    public class EventManager : MonoBehaviour
    {
        public static Dictionary<CustomMessage, Action<object>> broadcasters;

        public class DelayedMessage
        {
            public float remainingTime;
            public CustomMessage message;
            public object parameter;
            public bool stop;
        }
        /// <summary>
        /// Initialize recreates both collections, so running it again would clear all listeners and
        /// pending messages; this flag keeps it to one run.
        /// </summary>
        static bool isInitialized;
        static List<DelayedMessage> delayedMessages;
        
        // Use this for initialization
        public void Awake()
        {
            if (!isInitialized)
                Initialize();
        }

        static void Initialize()
        {
            delayedMessages = new List<DelayedMessage>();
            broadcasters = new Dictionary<CustomMessage, Action<object>>(new CustomMessageComparer());

            foreach (CustomMessage message in Enum.GetValues(typeof(CustomMessage)))
            {
                // Every enum value gets a key up front, so the indexer += in AddListener finds an
                // entry; a null slot combined with an action yields just that action.
                broadcasters[message] = null;
            }


            isInitialized = true;
        }

        public static void AddListener(CustomMessage message, Action<object> action)
        {
            if (!isInitialized)
                Initialize();

            broadcasters[message] += action;
        }

        // Update is called once per frame
        void Update()
        {
            if (!isInitialized || delayedMessages==null)
            {
                Initialize();
            }

            // A message whose time is up is marked stop and sent; when a later pass finds the stop
            // flag, the message is removed. With a 0.5 s delay at 60 fps (dt about 0.0167) it is
            // sent in about the 30th frame.
            for (int i = 0; i < delayedMessages.Count; i++)
            {
                if (!delayedMessages[i].stop)
                {
                    delayedMessages[i].remainingTime -= Time.deltaTime;
                    if (delayedMessages[i].remainingTime <= 0)
                    {
                        delayedMessages[i].stop = true;
                        // The stored sender goes in as the listener argument.
                        SendMessage(delayedMessages[i].parameter, delayedMessages[i].message);
                    }
                }
                else
                {
                    delayedMessages.Remove(delayedMessages[i]);
                }
            }
        }

        public static void RemoveListener(CustomMessage message, Action<object> action)
        {
            try
            {
                broadcasters[message] -= action;
            }
            catch (System.Exception e)
            {
                MagicDebug.DebugLogError(e.Message);
            }
        }

        /// <summary>
        /// Unlike the sender-less overload, this one does not call Initialize first. If a listener
        /// throws, the multicast call stops there, so later listeners in the chain are not run.
        /// </summary>
        public static void SendMessage(object sender, CustomMessage message)
        {
            try
            {
                if (broadcasters[message] != null)
                {
                    broadcasters[message](sender);
                }

            }
            catch (System.Exception e)
            {
                MagicDebug.DebugLogError(e.Message + e.StackTrace);
            }
        }

        public static void SendMessage(CustomMessage message)
        {
            if (!isInitialized)
                Initialize();
            try
            {

                if (broadcasters[message] != null)
                {
                    broadcasters[message](null);
                }

            }
            catch (System.Exception e)
            {
                MagicDebug.DebugLogError("Send message error :" + e.Message);
            }
        }


        /// <summary>
        /// Needs delayedMessages from an earlier Initialize, since this method does not set it up.
        /// </summary>
        public static void SendDelayedMessage(object sender, CustomMessage message, float time)
        {
            
            var delayedMessage = new DelayedMessage();
            delayedMessage.message = message;
            delayedMessage.parameter = sender;
            delayedMessage.remainingTime = time;
            delayedMessage.stop = false;
            delayedMessages.Add(delayedMessage);
        }


        public static void SendDelayedMessage( CustomMessage message, float time)
        {
            // Sends with a null sender.
            EventManager.SendDelayedMessage(null, message, time);
        }

    }

}
