using System;
using System.IO;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Hands out the installer's logger, which writes to the Log folder of the installer's
    /// app-data folder (%LOCALAPPDATA%\Ixnevia\Log).
    /// </summary>
    public static class LogHelper
    {
        private const string k_LogsFolderName = "Log";
        private const string k_LogFileName = "InstallerTrace.log";

        private static readonly Lazy<FileLogger> s_Logger = new Lazy<FileLogger>(() =>
            new FileLogger(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnevia", k_LogsFolderName, k_LogFileName)));

        public static bool LogVerboseEnabled
        {
            get { return s_Logger.Value.LogVerboseEnabled; }
        }

        public static ILogger GetLogger()
        {
            return s_Logger.Value;
        }

        /// <summary>
        /// All callers share the one installer log, whatever the flag.
        /// </summary>
        public static ILogger GetLogger(bool i_Shared)
        {
            return s_Logger.Value;
        }
    }
}
