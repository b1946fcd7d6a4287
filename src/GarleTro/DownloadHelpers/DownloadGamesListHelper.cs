using System;
using GarleTro.Enums;

namespace GarleTro.DownloadHelpers
{
    /// <summary>
    /// Downloads the games list. The client can do without it, so a failed download is reported
    /// and the install goes on to the next state.
    /// </summary>
    public class DownloadGamesListHelper : DownloadHelper
    {
        public DownloadGamesListHelper(IxneviaInstaller installer, eInstallerState nextState)
            : base(installer, nextState)
        {
        }

        protected override void Failed(Uri uri, eDownloadState state, string message)
        {
            m_Installer.Analytics.GameListDownloadFailed();
            Finish();
        }
    }
}
