namespace GarleTro
{
    /// <summary>
    /// How an install ended, as the finish analytics report it (the spellings are the counter
    /// names).
    /// </summary>
    public enum eInstallerFinishTypes
    {
        None,
        InstalledSuccesfully,
        AlredyInstalled,
        CancelBeforDownload,
        CancelAfterStartDownload,
        DownloadFailed,
        ChecksumError,
        SetupExtractError,
        SetupException,
        InstallFailed,
        NoAppDataWritePermission
    }
}
