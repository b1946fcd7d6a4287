using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using GarleTro.Enums;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.DownloadHelpers
{
    /// <summary>
    /// Downloads a file for an installer state, raising progress as it goes. When the file is
    /// done (and Completed accepts it) it raises FinishedSuccessfully and moves the installer to
    /// NextState, which is what chains the download states; a failure raises the error state
    /// instead and leaves the installer where it is.
    /// </summary>
    public class DownloadHelper : IDisposable
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger();
        private const double k_BytesInMegaByte = 1024 * 1024;

        protected readonly IIxneviaInstaller m_Installer;
        private WebClient m_WebClient;
        private Stopwatch m_Stopwatch;

        public DownloadHelper(IIxneviaInstaller installer, eInstallerState nextState)
        {
            m_Installer = installer;
            NextState = nextState;
        }

        public event EventHandler<FileDownloadProgressEventArgs> FileDownloadProgressChanged;

        public eInstallerState NextState { get; set; }

        public FileDownloadProgress FileDownloadProgress { get; private set; }

        /// <summary>
        /// Starts downloading uri to localPath in the background.
        /// </summary>
        public virtual void BeginDownload(Uri uri, string localPath)
        {
            FileDownloadProgress = new FileDownloadProgress { FileUrl = uri.ToString(), FirstTimeProgressChanged = true };
            m_Stopwatch = Stopwatch.StartNew();
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));

            WebClient client = new WebClient();
            m_WebClient = client;
            client.DownloadProgressChanged += (sender, e) => OnProgress(e.BytesReceived, e.TotalBytesToReceive, e.ProgressPercentage);
            client.DownloadFileCompleted += (sender, e) => OnDownloadFileCompleted(uri, localPath, e);
            client.DownloadFileAsync(uri, localPath);
        }

        /// <summary>
        /// Stops a download under way; it ends as an error.
        /// </summary>
        public void Reset()
        {
            m_WebClient?.CancelAsync();
        }

        protected void OnProgress(long bytesReceived, long totalBytes, int percentage)
        {
            FileDownloadProgress progress = FileDownloadProgress;
            progress.BytesReceived = bytesReceived;
            progress.MegaBytesReceived = Math.Round(bytesReceived / k_BytesInMegaByte, 2);
            progress.TotalMegaBytesToReceive = Math.Round(totalBytes / k_BytesInMegaByte, 2);
            progress.ProgressPercentage = Math.Max(0, Math.Min(100, percentage));
            double seconds = m_Stopwatch.Elapsed.TotalSeconds;
            progress.AverageDownloadRate = seconds > 0 ? Math.Round(bytesReceived / 1024.0 / seconds, 2) : 0;
            Raise(eDownloadState.Downloading, null);
            progress.FirstTimeProgressChanged = false;
        }

        private void OnDownloadFileCompleted(Uri uri, string localPath, AsyncCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                string message = e.Cancelled ? "Download cancelled" : e.Error.Message;
                s_Logger.LogError("Download of " + uri + " failed: " + message);
                Failed(uri, eDownloadState.ErrorDownloading, message);
                return;
            }

            long length = new FileInfo(localPath).Length;
            OnProgress(length, length, 100);
            eDownloadState result;
            try
            {
                result = Completed(uri, localPath);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Handling the download of " + uri + " failed", ex);
                result = eDownloadState.ErrorGeneral;
            }

            if (result == eDownloadState.FinishedSuccessfully)
                Finish();
            else if (result == eDownloadState.Downloading)
                return;
            else
                Failed(uri, result, "Download of " + uri + " ended with " + result);
        }

        /// <summary>
        /// Checks and handles the downloaded file; FinishedSuccessfully moves the installer on,
        /// Downloading waits for more files.
        /// </summary>
        protected virtual eDownloadState Completed(Uri uri, string localPath)
        {
            return eDownloadState.FinishedSuccessfully;
        }

        /// <summary>
        /// Reports a failed download.
        /// </summary>
        protected virtual void Failed(Uri uri, eDownloadState state, string message)
        {
            Raise(state, message);
        }

        protected void Finish()
        {
            Raise(eDownloadState.FinishedSuccessfully, null);
            m_Installer.InstallerState = NextState;
        }

        protected void Raise(eDownloadState state, string message)
        {
            FileDownloadProgressChanged?.Invoke(this, new FileDownloadProgressEventArgs
            {
                DownloadState = state,
                FileDownloadProgress = FileDownloadProgress,
                Message = message
            });
        }

        public void Dispose()
        {
            m_WebClient?.Dispose();
        }
    }
}
