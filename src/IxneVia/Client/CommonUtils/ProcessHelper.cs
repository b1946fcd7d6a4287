using System.Diagnostics;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils
{
    public static class ProcessHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Starts the process and logs what was started.
        /// </summary>
        public static Process Start(ProcessStartInfo startInfo)
        {
            s_Logger.LogInfo("Starting " + startInfo.FileName + " " + startInfo.Arguments);
            return Process.Start(startInfo);
        }
    }
}
