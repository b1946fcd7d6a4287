using System;
using System.IO;
using System.Threading;
using GarleTro.Enums;

namespace GarleTro.DownloadHelpers
{
    /// <summary>
    /// Downloads the bundled apps, one BeginDownload each, and moves the installer on once the
    /// number of files SetFileCount gave has ended. A failed app is reported and left out (its
    /// .opk is missing, so FirstRun.xml marks it failed); the others go on.
    /// </summary>
    public class DownloadBundledAppsHelper : DownloadHelper
    {
        private int m_FilesLeft;

        public DownloadBundledAppsHelper(IxneviaInstaller installer, eInstallerState nextState)
            : base(installer, nextState)
        {
        }

        public void SetFileCount(int count)
        {
            m_FilesLeft = count;
        }

        protected override eDownloadState Completed(Uri uri, string localPath)
        {
            if (Interlocked.Decrement(ref m_FilesLeft) > 0)
                return eDownloadState.Downloading;
            return eDownloadState.FinishedSuccessfully;
        }

        protected override void Failed(Uri uri, eDownloadState state, string message)
        {
            m_Installer.Analytics.BundledAppsDownloadFailed(Path.GetFileNameWithoutExtension(uri.AbsolutePath));
            if (Interlocked.Decrement(ref m_FilesLeft) <= 0)
                Finish();
        }
    }
}
