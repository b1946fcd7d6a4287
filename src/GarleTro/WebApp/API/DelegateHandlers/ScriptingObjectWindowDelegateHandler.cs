/*
 * Exposes window actions to the page and decides each close of the installer window. Closing goes
 * through three checks in order: the controller may veto, a bypass or no-query answer closes at
 * once, and otherwise the page's query-close script function decides. A close that goes ahead
 * calls the controller's OnBeforeClosing.
 */
using GarleTro.Helpers;
using GarleTro.WebApp.API.Delegates;
using System;
using System.Windows.Forms;

namespace GarleTro.WebApp.API.DelegateHandlers
{
    public class ScriptingObjectWindowDelegateHandler: IScriptingObjectWindowDelegate
    {
        private const string kJSCallbackQueryClose = "GARLETRO_EVENT_QUERY_CLOSE_WINDOW";

        private InstallerWindowWebView _window;
        private WebBrowser _webBrowser;
        private readonly IWindowClosingController _controller;
        public bool ByPassOnClosing { get; set; }

        public ScriptingObjectWindowDelegateHandler(
            WebBrowser webBrowser,
            InstallerWindowWebView window,
            IWindowClosingController controller)
        {
            _window = window;
            _webBrowser = webBrowser;
            _controller = controller;
            // Subscribed here so closes from the user and from Close both pass through
            // WindowClosingCallback.
            _window.FormClosing += WindowClosingCallback;

            ByPassOnClosing = false;
        }

        public bool IsVisible()
        {
            return _window.Visible;
        }

        public bool IsMinimized()
        {
            return _window.WindowState == FormWindowState.Minimized;
        }

        public void StartDragging()
        {
            // Releases mouse capture, then synchronously sends a message to the window handle to
            // begin the drag requested by the page.
            Win32.ReleaseCapture();
            Win32.SendMessage(_window.Handle, 0xa1, 0x02, 0);
        }

        public void Minimize()
        {
            _window.WindowState = FormWindowState.Minimized;
        }

        public void Close()
        {
            // Skips only the page query; the controller can still veto the close.
            ByPassOnClosing = true;
            _window.Close();
        }

        public void Show()
        {
            _window.Visible = true;
        }

        public void Hide()
        {
            _window.Visible = false;
        }

        public void OpenWindow(string windowName)
        {
            _window.Delegate.OpenWindow(windowName);
        }


        public void OpenWindowWithParameters(string windowName, string argsString)
        {
            _window.Delegate.OpenWindowWithParams(windowName, argsString);
        }

        private void WindowClosingCallback(object sender, FormClosingEventArgs e)
        {
            bool queryUser = true;
            if (!_controller.OnQueryClosing(out queryUser))
            {
                e.Cancel = true;
                return;
            }

            if (ByPassOnClosing || !queryUser)
            {
                e.Cancel = false;
                _controller.OnBeforeClosing();
                return;
            }

            try
            {
                // A null result, as when the script gives no value, lets the close go ahead; a
                // non-bool result or an unreadable document cancels it through the catch.
                object scriptResult = _webBrowser.Document.InvokeScript(kJSCallbackQueryClose);
                if (scriptResult == null)
                {
                    _controller.OnBeforeClosing();
                    return;
                }

                e.Cancel = !((bool)scriptResult);
            }
            catch
            {
                e.Cancel = true;
            }

            if (!e.Cancel)
            {
                _controller.OnBeforeClosing();
            }
        }

    }
}
