/*
 * P/Invoke declarations for user32's window-style, mouse-capture and message calls, and the
 * window-position struct such messages carry.
 */
using System;
using System.Runtime.InteropServices;

namespace GarleTro.Helpers
{
    /// <summary>
    /// The user32 window calls the web-view windows use.
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        /// <summary>
        /// Returns false when Windows could not release the mouse capture.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
    }

    /// <summary>
    /// Win32's WINDOWPOS, as WM_WINDOWPOSCHANGING carries it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPOS
    {
        /// <summary>
        /// Sequential layout keeps the fields in the native struct's order, so a message's lParam
        /// can be marshalled into it; cx and cy are width and height.
        /// </summary>
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public uint flags;
    }
}
