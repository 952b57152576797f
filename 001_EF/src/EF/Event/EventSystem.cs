/*
 * Holds callbacks per string key in one shared instance. Send queues a callback, and Invoke runs a
 * key's queue in order and then empties it, so each queued callback fires once. Remove drops a
 * queue without running it.
 */
using System.Collections.Generic;
using EF.Templete;
using UnityEngine.Events;

namespace EF.Event
{
    public class EventSystem : Singleton<EventSystem>
    {
        private Dictionary<string, List<Callback>> mEventDict = new Dictionary<string, List<Callback>>();

        public void Send(string key, Callback callback)
        {
            if (!mEventDict.ContainsKey(key)) mEventDict.Add(key, new List<Callback>());
            mEventDict[key].Add(callback);
        }

        public void Invoke(string key)
        {
            if (!Contains(key)) return;
            List<Callback> cbs = mEventDict[key];
            for (int i = 0; i < cbs.Count; i++)
            {
                cbs[i]();
            }

            cbs.Clear();
        }

        public void Remove(string key)
        {
            if (!Contains(key)) return;
            mEventDict[key].Clear();
        }

        public bool Contains(string key)
        {
            // Emptied lists stay in the dictionary, so a key counts as live only while its list
            // holds at least one callback.
            if (!mEventDict.ContainsKey(key)) return false;
            if (mEventDict[key] == null) return false;
            return mEventDict[key].Count > 0;
        }

        public void Dispose()
        {
            mEventDict.Clear();
        }
    }
}
