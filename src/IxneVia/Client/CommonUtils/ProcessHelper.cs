using System.Diagnostics;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils
{
    public static class ProcessHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Starts the process and logs what was started. A working folder is given without its
        /// closing separator (Mono cannot start a process in "dir\").
        /// </summary>
        public static Process Start(ProcessStartInfo startInfo)
        {
            string folder = startInfo.WorkingDirectory;
            if (!string.IsNullOrEmpty(folder) && folder != System.IO.Path.GetPathRoot(folder))
                startInfo.WorkingDirectory = folder.TrimEnd('\\', '/');
            s_Logger.LogInfo("Starting " + startInfo.FileName + " " + startInfo.Arguments);
            return Process.Start(startInfo);
        }
    }
}
