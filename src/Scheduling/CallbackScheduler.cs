/*
 * Keeps two queues of callbacks, one keyed by an absolute frame number and one by a
 * realtime-seconds deadline. The schedule methods turn a relative delay into that key, and Update
 * hands each queue the current frame count or realtime so it can run what is due.
 */
using System;
using UnityEngine;
using Core;

namespace Scheduling
{
    // utility class to handle timed events
    public class CallbackScheduler
    {
        public void ScheduleAfterFrames(Action callback, int numFrames)
        {
            // The key is absolute: at frame 100 with numFrames 3 it is 103.
            m_FrameEvents.Add(UnityEngine.Time.frameCount + numFrames, callback);
        }

        public void ScheduleAfterSeconds(Action callback, double numSeconds)
        {
            m_TimeBasedEvents.Add(Globals.RealtimeSinceStartup() + numSeconds, callback);
        }
        
        public void ScheduleRepeated(IndexedCallback function, double startDelayInSeconds, double intervalTimeInSeconds, int intervalCounts)
        {
            for (int i = 0; i < intervalCounts; i++)
            {
                // Copying i gives each lambda its own index, because the for variable is shared.
                // With delay 1, interval 0.5 and count 3, deadlines are now+1, now+1.5 and now+2
                // with indices 0, 1 and 2.
                int numInt = i;
                m_TimeBasedEvents.Add(Globals.RealtimeSinceStartup() + startDelayInSeconds + intervalTimeInSeconds * i, () => function(numInt));
            }
        }

        public delegate void IndexedCallback(int numInterval);

        public void ClearAll()
        {
            m_TimeBasedEvents.Clear();
            m_FrameEvents.Clear();
        }

        public bool IsEmpty()
        {
            return m_TimeBasedEvents.IsEmpty() && m_FrameEvents.IsEmpty();
        }

        private FrameBasedEvents<int> m_FrameEvents = new FrameBasedEvents<int>();
        private FrameBasedEvents<double> m_TimeBasedEvents = new FrameBasedEvents<double>();

        public void ScheduleOnBoth(Action callback)
        {
            // Removes the callback from both queues rather than adding it.
            m_FrameEvents.RemoveCallbacks(callback);
            m_TimeBasedEvents.RemoveCallbacks(callback);
        }

        // runs the callbacks that are due
        public void Update()
        {
            m_TimeBasedEvents.Update(Globals.RealtimeSinceStartup());
            m_FrameEvents.Update(UnityEngine.Time.frameCount);
        }
    }
}
