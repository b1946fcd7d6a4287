namespace GarleTro
{
    /// <summary>
    /// The result of running the client's setup.
    /// </summary>
    public enum eIxneviaInstallationResult
    {
        NotInstalled,
        InstalledSuccesfully,
        AlreadyInstalled,
        InstallationFailed,
        InstallationFatalError,
        InstallationTimedout,
        InstallationCancelledIxneviaIsRunning,
        SetupCheckSumError,
        SetupExtractError
    }
}
