using System;
using System.Collections.Generic;

namespace Scheduling
{
    // callbacks keyed by the frame or time at which they are due, run in the order of that key
    public class FrameBasedEvents<T> where T : IComparable<T>
    {
        public void Add(T dueAt, Action callback)
        {
            // Inserts after the last entry with a key at or before dueAt, so equal keys run in the
            // order they were added. For example, keys 1,2,2,5 plus 2 give index 3.
            int index = m_Events.FindLastIndex(e => e.Key.CompareTo(dueAt) <= 0) + 1;
            m_Events.Insert(index, new KeyValuePair<T, Action>(dueAt, callback));
        }

        public void RemoveCallbacks(Action callback)
        {
            // Removes every entry holding an equal delegate, whatever its key.
            m_Events.RemoveAll(e => e.Value == callback);
        }

        public void Clear()
        {
            m_Events.Clear();
        }

        public bool IsEmpty()
        {
            return m_Events.Count == 0;
        }

        // runs and removes every callback that is due at the given frame or time
        public void Update(T now)
        {
            // The entry is removed before it is invoked, so a callback that throws is not rerun. A
            // callback added during the loop with a key at or before now runs in this same call.
            while (m_Events.Count > 0 && m_Events[0].Key.CompareTo(now) <= 0)
            {
                Action callback = m_Events[0].Value;
                m_Events.RemoveAt(0);
                callback();
            }
        }

        private List<KeyValuePair<T, Action>> m_Events = new List<KeyValuePair<T, Action>>();
    }
}
