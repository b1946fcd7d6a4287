using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils
{
    public static class OSInfoHelper
    {
        private const string k_CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string k_InsiderKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\WindowsSelfHost\Applicability";

        /// <summary>
        /// Windows' build number, from the registry where it is kept, else the OS version's.
        /// </summary>
        public static string OSBuild
        {
            get
            {
                return Registry.GetValue(k_CurrentVersionKey, "CurrentBuild", null) as string
                       ?? Environment.OSVersion.Version.Build.ToString();
            }
        }

        /// <summary>
        /// The file version of kernel32.dll, which tells the real Windows version; the OS version
        /// where that file is not there.
        /// </summary>
        public static string GetOsVerByKernelDllStr()
        {
            string kernel = Path.Combine(Environment.SystemDirectory, "kernel32.dll");
            if (File.Exists(kernel))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(kernel);
                return string.Format("{0}.{1}.{2}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
            }
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// The screen's horizontal DPI, "96" when it cannot be read.
        /// </summary>
        public static string GetSystemDPI()
        {
            try
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    return ((int)graphics.DpiX).ToString();
            }
            catch (Exception)
            {
                return "96";
            }
        }

        /// <summary>
        /// True under Windows' SYSTEM account. Off Windows there is none (Mono would call root so).
        /// </summary>
        public static bool RunningAsSystemAccount()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return identity.IsSystem;
        }

        /// <summary>
        /// True on a Windows Insider (flighting) build.
        /// </summary>
        public static bool IsWindows10Insider()
        {
            return !string.IsNullOrEmpty(Registry.GetValue(k_InsiderKey, "BranchName", null) as string);
        }

        public static int getOSArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }
    }
}
