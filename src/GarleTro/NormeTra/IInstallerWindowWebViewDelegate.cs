namespace GarleTro.NormeTra
{
    /// <summary>
    /// What a web-view window asks of its owner: the main window, opening other windows of the
    /// app, and the fallback when the web app cannot load.
    /// </summary>
    public interface IInstallerWindowWebViewDelegate
    {
        InstallerWindowWebView GetMainWindow();
        void OnFailedToLoadWebApp();
        void OpenWindow(string windowName);
        void OpenWindowWithParams(string windowName, string argsString);
    }
}
