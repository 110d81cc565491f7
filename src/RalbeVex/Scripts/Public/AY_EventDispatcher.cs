/*
 * A lazily created global dispatcher that keeps one multicast delegate per event type string.
 * Dispatch wraps the data in a new AY_Event and calls every listener for that type, in the order
 * they were added.
 */
using System;
using System.Collections.Generic;

namespace RalbeVex.Public
{
    public class AY_EventDispatcher
    {
        private static AY_EventDispatcher instance;
        private Dictionary<string, Action<AY_Event>> listeners = new Dictionary<string, Action<AY_Event>>();

        public static AY_EventDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AY_EventDispatcher();
                }
                return instance;
            }
        }

        public void AddListener(string eventType, Action<AY_Event> listener)
        {
            Action<AY_Event> current;
            listeners.TryGetValue(eventType, out current);
            // Removing before adding keeps one copy: adding the same listener twice still calls it
            // once, and null minus a listener stays null.
            listeners[eventType] = current - listener + listener;
        }

        public void Dispatch(string eventType, object data = null)
        {
            Action<AY_Event> listener;
            if (listeners.TryGetValue(eventType, out listener) && listener != null)
            {
                listener(new AY_Event(data));
            }
        }
    }
}
