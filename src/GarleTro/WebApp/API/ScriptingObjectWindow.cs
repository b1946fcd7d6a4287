/*
 * Window control for page script over COM: visibility and minimized status, dragging, minimize,
 * close, show, hide and opening named windows. All members forward directly to the window
 * delegate.
 */
using System.Runtime.InteropServices;
using GarleTro.WebApp.API.Delegates;

namespace GarleTro.WebApp.API
{
    [ComVisibleAttribute(true)]
    public class ScriptingObjectWindow
    {
        private IScriptingObjectWindowDelegate _delegate;

        public ScriptingObjectWindow(IScriptingObjectWindowDelegate i_Delegate)
        {
            _delegate = i_Delegate;
        }

        /// <summary>
        /// Both status properties query the delegate on every read, so they reflect the window's
        /// current state.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _delegate.IsVisible();
            }
        }

        public bool Minimized
        {
            get
            {
                return _delegate.IsMinimized();
            }
        }

        public void StartDragging()
        {
            _delegate.StartDragging();
        }

        public void Minimize()
        {
            _delegate.Minimize();
        }

        public void Close()
        {
            _delegate.Close();
        }

        public void Show()
        {
            _delegate.Show();
        }

        public void Hide()
        {
            _delegate.Hide();
        }

        public void OpenWindow(string windowName)
        {
            _delegate.OpenWindow(windowName);
        }

        /// <summary>
        /// The argument string is passed through unparsed, together with the window name.
        /// </summary>
        public void OpenWindowWithParameters(string windowName, string argsString)
        {
            _delegate.OpenWindowWithParameters(windowName, argsString);
        }
    }
}
