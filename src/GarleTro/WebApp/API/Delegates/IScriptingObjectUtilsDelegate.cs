namespace GarleTro.WebApp.API.Delegates
{
    /// <summary>
    /// Host helpers the setup page cannot do itself: folder picking, opening the browser, reading
    /// files.
    /// </summary>
    public interface IScriptingObjectUtilsDelegate
    {
        /// <summary>
        /// Checks if another instance of the Garletro is currently running.
        /// </summary>
        /// <returns>True if installer is already running.</returns>
        bool InstallerAlreadyRunning();

        /// <summary>
        /// Opens IxneVia FolderSelectDialog
        /// </summary>
        /// <param name="description">the description to display in the popup</param>
        /// <returns>The path that was selected or null if cancelled</returns>
        string OpenSelectFolderPicker(string description);

        /// <summary>
        /// The result reports whether the browser could be started with the url.
        /// </summary>
        bool OpenDefaultBrowser(string url);

        /// <summary>
        /// Reads a local file by path and returns its content as a string.
        /// </summary>
        string GetFileContent(string path);
    }
}
