using System.Diagnostics;
using IxneVia.Client.CommonUtils;

namespace GarleTro.Helpers
{
    public static class SystemUtility
    {
        /// <summary>
        /// Starts a program with the rights of a normal user even from an elevated installer,
        /// through Windows' runas with the basic-user trust level. Throws where that cannot run.
        /// </summary>
        public static void ExecuteProcessUnElevated(string process, string args, string currentDirectory)
        {
            var startInfo = new ProcessStartInfo("runas.exe", string.Format("/trustlevel:0x20000 \"\\\"{0}\\\" {1}\"", process, args))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = currentDirectory
            };
            ProcessHelper.Start(startInfo);
        }
    }
}
