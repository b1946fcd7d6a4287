/*
 * Small Windows helpers: a stream copy, and a call that finds running processes by name and then
 * restores and raises each one's main window through user32.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class Utils
    {
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(System.IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        public static void CopyStream(Stream input, Stream output)
        {
            input.CopyTo(output);
        }

        /// <summary>
        /// Restores and brings to the front the main window of a running process of that name.
        /// </summary>
        public static void BringBackgroundProcessWindowToFront(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                // Processes with a zero main-window handle are skipped. Every other process with
                // that name is restored and raised in turn.
                if (process.MainWindowHandle == System.IntPtr.Zero)
                    continue;
                ShowWindow(process.MainWindowHandle, SW_RESTORE);
                SetForegroundWindow(process.MainWindowHandle);
            }
        }
    }
}
