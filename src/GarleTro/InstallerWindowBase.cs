/*
 * Serves as the Form base for installer windows, holding the options and installer service for
 * subclasses and optionally changing how window messages are handled. When the WindowSettings
 * passed in enable AllowDraggingOutsideScreen, WndProc sends every message through
 * HandleAllowDraggingWndProc. That handler tracks the move/size loop with two flags, and once
 * mouse capture changes during a loop it adds SWP_NOMOVE to each position change until the loop
 * ends.
 */
using GarleTro.OWCommandLine;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.NormeTra;
using GarleTro.WebApp.Manifest;
using System;
using System.Windows.Forms;
using GarleTro.Helpers;
using System.Runtime.InteropServices;

namespace GarleTro
{
    public class InstallerWindowBase : Form
    {
        public class WindowSettings
        {
            public bool AllowDraggingOutsideScreen { get; set; }
        }

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WM_ENTERSIZEMOVE = 0x231;
        private const int WM_EXITSIZEMOVE = 0x232;
        private const int WM_CAPTURECHANGED = 0x215;
        private const int WM_WINDOWPOSCHANGING = 0x46;
        private const uint SWP_NOMOVE = 0x2;

        protected Options _options;
        protected readonly IIxneviaInstaller _ixneviaInstaller;
        private WindowSettings _windowSettings;
        private bool _inMovesizeLoop;
        private bool _inhibitMoveSizeLoop;

        /// <summary>
        /// Leaves _windowSettings null, so WndProc passes every message straight to the default
        /// handler.
        /// </summary>
        private InstallerWindowBase()
        {
        }

        public InstallerWindowBase(
            Options options,
            IIxneviaInstaller ixneviaInstaller,
            WindowSettings windowSettings)
        {
            _options = options;
            _ixneviaInstaller = ixneviaInstaller;
            _windowSettings = windowSettings;
        }

        public void DisableMaximizeBox()
        {
            // Clears only the maximize-box bit and writes the other style bits back unchanged;
            // reading Handle creates the window handle if it does not exist yet.
            var winStyles = Win32.GetWindowLong(Handle, GWL_STYLE);
            winStyles &= (~(WS_MAXIMIZEBOX));
            Win32.SetWindowLong(Handle, GWL_STYLE, winStyles);
        }

        protected override void WndProc(ref Message m)
        {
            if (_windowSettings == null) {
                base.WndProc(ref m);
                return;
            }

            if (!_windowSettings.AllowDraggingOutsideScreen) {
                base.WndProc(ref m);
                return;
            }

            HandleAllowDraggingWndProc(ref m);
        }

        private void HandleAllowDraggingWndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_ENTERSIZEMOVE:
                    _inMovesizeLoop = true;
                    _inhibitMoveSizeLoop = false;
                    break;
                case WM_EXITSIZEMOVE:
                    _inMovesizeLoop = false;
                    _inhibitMoveSizeLoop = false;
                    break;
                case WM_CAPTURECHANGED:
                    // Inhibits only when capture changes inside a move/size loop; a capture change
                    // outside a loop resets the flag.
                    _inhibitMoveSizeLoop = _inMovesizeLoop;
                    break;
                case WM_WINDOWPOSCHANGING:
                    if (_inhibitMoveSizeLoop)
                    {
                        var pos = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
                        // SWP_NOMOVE stops the position from changing while the other requested
                        // fields pass through; the edited struct is copied back into the same
                        // LParam.
                        pos.flags |= SWP_NOMOVE;
                        Marshal.StructureToPtr(pos, m.LParam, true);
                        m.Result = (IntPtr)0;
                    }
                    else
                    {
                        base.WndProc(ref m);
                        return;
                    }
                    break;
            }

            // Cases that break out, including an inhibited position change, still reach the
            // default handler, which then sees the edited WINDOWPOS.
            base.WndProc(ref m);
        }
    }
}
