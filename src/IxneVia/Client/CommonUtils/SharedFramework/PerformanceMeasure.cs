/*
 * Times intervals in seconds, using the Windows high-resolution counter or, if that is missing,
 * the millisecond clock. StartMeasure and EndMeasure bracket one interval at a time, and each
 * completed interval is added to Total until ResetTotal clears it. Static helpers report the
 * process working set and format byte counts as megabytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class PerformanceMeasure
    {
        private readonly long m_Frequency;
        private readonly bool m_HighFrequencySupported;
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private static Process s_CurrentProcess = Process.GetCurrentProcess();

        private long m_Start;
        private bool m_InMeasure;
        private double m_Total;

        [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        public double Total
        {
            get { return m_Total; }
        }

        public PerformanceMeasure()
        {
            // Without a high-resolution counter, GetTime returns milliseconds, so a frequency of
            // 1000 keeps TimeInterval in seconds.
            m_HighFrequencySupported = QueryPerformanceFrequency(out m_Frequency);
            if (!m_HighFrequencySupported)
            {
                m_Frequency = 1000;
            }
        }

        public long GetTime()
        {
            long Result;
            if (m_HighFrequencySupported)
            {
                QueryPerformanceCounter(out Result);
            }
            else
            {
                Result = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
            return Result;
        }

        public double TimeInterval(long i_Start, long i_End)
        {
            // Converts counter ticks to seconds: with frequency 1000, a start of 5000 and an end
            // of 5250 give 0.25.
            return (double)(i_End - i_Start) / (double)m_Frequency;
        }

        public long StartMeasure()
        {
            if (m_InMeasure)
            {
                throw (new Exception("Starting measure while in measure"));
            }
            m_InMeasure = true;
            m_Start = GetTime();
            return m_Start;
        }

        public double EndMeasure()
        {
            // Closes the open measurement and adds it to Total without checking that one was
            // started; call it only after StartMeasure, or the interval runs from the last start
            // value, which is zero at first.
            m_InMeasure = false;
            double Result = TimeInterval(m_Start, GetTime());
            m_Total += Result;
            return Result;
        }

        public double PartialMeasure()
        {
            // Elapsed time since the open start; the measurement stays open and Total is not
            // changed.
            return TimeInterval(m_Start, GetTime());
        }

        public void ResetTotal()
        {
            m_Total = 0;
        }

        public static long PrivateWorkingSet()
        {
            try
            {
                // Process caches property values after the first read, so Refresh is needed to get
                // the current working set; any failure yields 0.
                s_CurrentProcess?.Refresh();
                return s_CurrentProcess?.WorkingSet64 ?? 0;
            }
            catch
            {
                return 0;
            }
        }

        public static string MemoryMBString(long i_Ammount)
        {
            // Uses decimal megabytes and the current culture: 2,500,000 bytes gives "2.50MB" under
            // an English culture.
            double Amount = ((double)i_Ammount) / 1000000.0;
            return string.Format("{0:f2}MB", Amount);
        }

        public static string MemoryDiff(long i_Start)
        {
            // Gives a negative value when the working set has shrunk since i_Start was taken.
            return MemoryMBString(PrivateWorkingSet() - i_Start);
        }
    }
}
