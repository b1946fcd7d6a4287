using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.CommonUtils
{
    public class AllaRelConsts
    {
        /// <summary>
        /// Hours between scheduled update runs.
        /// </summary>
        public const double kScheduledTaskIntervalInHours = 4.0;
        public const string k_UpdaterTaskSchedulerDescription = "Keeps your Ixnevia software up to date.  If this task is disabled or stopped, your Ixnevia software will not be kept up to date, meaning security vulnerabilities that may arise cannot be fixed and features may not work.  This task is uninstalled when the Ixnevia software is uninstalled from your computer.";
        public const string kUpdaterTaskSchedulerTitle = "Ixnevia Updater Task";
        public const string k_LaunchIxnevia_Flag = "/LaunchIxnevia";
        public const string k_Register_Flag = "/Register";
        public const string k_Unregister_Flag = "/Unregister";
        public const string k_Update_Flag = "/Update";
        public const string K_Runningfrom_Flag = "/RunningFrom";
        public const string K_OriginRunningfrom_Flag = "/OriginRunningFrom";
        public const string k_CanRequestUAC_Flag = "/CanRequestUAC";
        public const string k_SelfLaunched_Flag = "/SelfLaunched";
        public const string k_Benchmark_Flag = "/Benchmark";
        public const string k_RunAsAdminFlag = "/RunAsAdmin";
        public const string k_GamelistDelta = "/GameList";
        public const string k_ForceUpdate = "/ForceUpdate";
        public const string k_ForceUpdateSilent = "/ForceUpdateSilent";
        public const string k_WriteIdleTime = "/IdleTime";
        public const string k_UpdateFWRRules = "/UpdateFWRules";
        public const string k_RemoveControlFolder = "/RemoveControlFolder";
        public const string k_EnableCrashDump = "/EnableCrashDump";

        /// <summary>
        /// Value that goes with the Benchmark switch rather than a switch itself, so it has no
        /// leading slash.
        /// </summary>
        public const string kBenchmarkHWPerformanceFlag = "hw-perf";

        /// <summary>
        /// Format with one argument to name a kernel object in the Global\ namespace, which is
        /// visible across sessions. {0} is the only placeholder.
        /// </summary>
        public const string kStopBenchmarkProcessCommand = @"Global\Ixnevia.Benchmark.Stop.{0}";

        public const string k_IxneviaServiceName = "AllaRel";
        public const string k_IxneviaServiceDescription = "Ixnevia Updater Windows SCM";
        public const string kCrashHandlerProcessName = "IxneviaCrashHandler.exe";

        /// <summary>
        /// Well-known SID for the Everyone group.
        /// </summary>
        public const string k_EveryonePermission = "S-1-1-0";

        public const string k_RegistryProfileList = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
    }

    static class Folders
    {
        /// <summary>
        /// Prefers the 32-bit Program Files folder, which exists only on 64-bit Windows, then falls
        /// back to ProgramFiles. If neither variable is set, Combine gets an empty string and the
        /// result is the relative path "Ixnevia".
        /// </summary>
        public static readonly string k_IxneviaProgramFilesFolder = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetEnvironmentVariable("ProgramFiles") ?? string.Empty, "Ixnevia");
        /// <summary>
        /// Static fields initialize in textual order, so k_IxneviaProgramFilesFolder is already set
        /// when this list is built. Moving the list above it would add a null entry.
        /// </summary>
        public static List<string> Collection = new List<string>
        {
            AllaRel.IxneviaInfo.IxneviaCommonApplicationData,
            AllaRel.IxneviaInfo.IxneviaCommonProgramFilesX86,
            k_IxneviaProgramFilesFolder
        };
    }
}
