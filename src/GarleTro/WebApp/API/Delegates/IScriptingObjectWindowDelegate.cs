namespace GarleTro.WebApp.API.Delegates
{
    /// <summary>
    /// Window operations called from the page, because the page has no native window control.
    /// </summary>
    public interface IScriptingObjectWindowDelegate
    {
        /// <summary>
        /// Is the window currently visible (also not minimized).
        /// </summary>
        bool IsVisible();

        /// <summary>
        /// Is the window currently minimized?
        /// </summary>
        bool IsMinimized();

        /// <summary>
        /// Called when window is dragged (header) to allow dragging with css app-region: drag.
        /// </summary>
        void StartDragging();

        /// <summary>
        /// If/when minimizes / close to tray should be supported in some windows.
        /// </summary>
        void Minimize();

        /// <summary>
        /// Window control box close button got clicked.
        /// </summary>
        void Close();

        /// <summary>
        /// Internal to browser.
        /// </summary>
        void Show();

        /// <summary>
        /// Internal to browser.
        /// </summary>
        void Hide();
        /// <summary>
        /// Open a window by a registered name.
        /// </summary>
        /// <param name="windowName">name of registered window</param>
        void OpenWindow(string windowName);
        /// <summary>
        /// Open a window by a registered name.
        /// </summary>
        /// <param name="windowName">name of registered window</param>
        /// <param name="argsString">windows args string</param>
        void OpenWindowWithParameters(string windowName, string argsString);
    }
}
