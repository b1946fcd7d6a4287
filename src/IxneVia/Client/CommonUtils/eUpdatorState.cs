/*
 * Updater states, from Started through the download and install outcomes to Idle, Disabled and
 * FailToRunUpdater.
 */
namespace IxneVia.Client.CommonUtils
{
    public enum eUpdatorState
    {
        Started,
        UpToDate,
        DownloadingUpdate,
        InstallingUpdate,
        InstallComplete,
        InstallProblem,
        UACRequired,
        UpdateAvailableForInstall,
        Idle,
        InactiveUser,
        Disabled,
        FailToRunUpdater
    }
}
