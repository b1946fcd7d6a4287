/*
 * Measures elapsed times for arbitrary id objects against one stopwatch that starts when the
 * manager is constructed. StartTiming records a TimingToken for an id, and EndTiming removes it
 * and subtracts it from the current token. Separate locks guard the start table and the stopwatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxneVia.Client.CommonUtils.SharedFramework {
    public class TimingManager {
        public TimingManager() {
            m_Stopwatch = Stopwatch.StartNew();
        }

        public void StartTiming(object i_Id) {
            lock (m_Timestamps) {
                // Starting an id that is already open overwrites its earlier start.
                m_Timestamps[i_Id] = CurrentTime;
            }
        }

        public TimeSpan EndTiming(object i_Id) {
            lock (m_Timestamps) {
                // An id with no open start throws KeyNotFoundException; ids are matched by Equals
                // and GetHashCode.
                TimingToken startTiming = m_Timestamps[i_Id];
                m_Timestamps.Remove(i_Id);
                return CurrentTime - startTiming;
            }

        }

        public TimingToken CurrentTime {
            get {
                // Both timing methods take the m_Timestamps lock before this one, so the two locks
                // are always taken in the same order.
                lock (m_Stopwatch) {
                    return new TimingToken(m_Stopwatch.Elapsed);
                }
            }
        }

        private Stopwatch m_Stopwatch;
        private Dictionary<object, TimingToken> m_Timestamps = new Dictionary<object, TimingToken>();

    }

    public class TimingToken {
        private TimeSpan m_Timespan;

        internal TimingToken(TimeSpan i_TimeSpan) {
            m_Timespan = i_TimeSpan;
        }

        public static TimeSpan operator -(TimingToken t1, TimingToken t2) {
            // A null operand gives zero instead of throwing.
            if (t1 == null || t2 == null) {
                return TimeSpan.FromMilliseconds(0);
            }
            return t1.m_Timespan - t2.m_Timespan;
        }

        public static TimingToken operator +(TimingToken t1, TimeSpan t2) {
            return new TimingToken(t1.m_Timespan + t2);
        }

        public TimingToken FloorSeconds() {
            // Drops the fraction of a second, e.g. 00:01:02.750 becomes 00:01:02.
            return new TimingToken(new TimeSpan(m_Timespan.Days, m_Timespan.Hours, m_Timespan.Minutes, m_Timespan.Seconds));
        }
    }
}
