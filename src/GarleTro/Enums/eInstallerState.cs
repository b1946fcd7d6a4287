namespace GarleTro.Enums
{
    /// <summary>
    /// The installer's states in the order an install passes them (the newer form of
    /// InstallerState): each download state moves to the next when its download is done.
    /// </summary>
    public enum eInstallerState
    {
        Idle,
        FetchingSetupLink,
        FetchingGameslistLink,
        Initialized,
        DownloadingSetup,
        DownloadingGamesList,
        DownloadingBundledApps,
        SetupReadyForInstall,
        Installing,
        SetupInstalled,
        InstallingDotNetPrerequisites,
        PostInstallation,
        UpdateDefaultExtensions,
        InstalledSuccessfully,
        ErrorState
    }
}
