namespace GarleTro.WebApp.API.DelegateHandlers
{
    /// <summary>
    /// Lets the host window ask the web setup page whether the window may close. OnQueryClosing
    /// must set queryUser on every path, since it is an out parameter.
    /// </summary>
    public interface IWindowClosingController
    {
        /// <summary>
        /// Called when X button is clicked of window ("window closing" handler).
        /// If queryUser is false will return 'true' if the window can be closed (and fill queryUser).
        /// If queryUser is true, will return false and ask user if they want to close.
        /// </summary>
        /// <returns>true if can close, false if should ask user first</returns>
        bool OnQueryClosing(out bool queryUser);

        /// <summary>
        /// Runs once closing has been decided, just before the window goes away.
        /// </summary>
        void OnBeforeClosing();
    }
}
