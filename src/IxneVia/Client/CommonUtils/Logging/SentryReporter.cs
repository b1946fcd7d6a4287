using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Stand-in for the vendor's crash-reporting service, which cannot be had here: a captured
    /// exception is written to the installer's log.
    /// </summary>
    public class SentryReporter
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static SentryReporter Instance { get; } = new SentryReporter();

        public void Capture(Exception e)
        {
            s_Logger.LogErrorEx("Captured for crash reporting", e);
        }
    }
}
