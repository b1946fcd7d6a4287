/*
 * Event data for download progress and for installer state changes, which also carry the state
 * left.
 */
using System;
using GarleTro.DownloadHelpers;

namespace GarleTro.Enums
{
    public class FileDownloadProgressEventArgs : EventArgs
    {
        public eDownloadState DownloadState { get; set; }
        public FileDownloadProgress FileDownloadProgress { get; set; }
        /// <summary>
        /// DownloadHelper leaves it null except when it reports a failure.
        /// </summary>
        public string Message { get; set; }
    }

    public class InstallerStateChangedEventArgs : EventArgs
    {
        public eInstallerState InstallerState { get; set; }
        public eInstallerState PrevState { get; set; }
    }
}
