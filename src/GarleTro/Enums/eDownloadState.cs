/*
 * A download's state; every value after FinishedSuccessfully is a kind of failure.
 */
namespace GarleTro.Enums
{
    public enum eDownloadState
    {
        Idle,
        Downloading,
        FinishedSuccessfully,
        ErrorDownloading,
        ErrorCheckSum,
        ErrorExtracting,
        ErrorDiskSpace,
        ErrorGeneral
    }
}
