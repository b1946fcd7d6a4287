/*
 * Fetches the setup package through the base download, then verifies and unpacks it before the
 * installer moves on. BeginDownload reports analytics and arms a one-shot timer whose firing
 * cancels the download, which the base then hands to Failed. Completed runs when a download
 * finishes: it drops the timer, checks both hashes and extracts. The base turns its result into
 * Finish or into Failed with that state.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using GarleTro.Enums;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace GarleTro.DownloadHelpers
{
    /// <summary>
    /// Downloads the client's setup package (a 7z archive), checks it against the MD5 and SHA1
    /// the install info gives, and extracts IxneviaSetup.exe to where the installer runs it
    /// (SetupSavedLocation). A download still running after the timeout is stopped.
    /// </summary>
    public class DownloadSetupHelper : DownloadHelper
    {
        /// <summary>
        /// The same installer the base holds, kept with its concrete type because
        /// SetupSavedLocation is read from it.
        /// </summary>
        private readonly IxneviaInstaller m_IxneviaInstaller;
        private readonly bool m_Tester;
        /// <summary>
        /// Delay from BeginDownload to cancelling the download; the timer fires once, since its
        /// period is Timeout.Infinite.
        /// </summary>
        private readonly int m_TimeoutInMilliseconds;
        private Timer m_Timeout;

        public DownloadSetupHelper(IxneviaInstaller installer, eInstallerState nextState, bool tester, int timeoutInMilliseconds)
            : base(installer, nextState)
        {
            m_IxneviaInstaller = installer;
            m_Tester = tester;
            m_TimeoutInMilliseconds = timeoutInMilliseconds;
        }

        public string SetupVersion { get; set; }
        public string SetupChecksumMD5 { get; set; }
        public string SetupChecksumSHA1 { get; set; }

        public override void BeginDownload(Uri uri, string localPath)
        {
            m_IxneviaInstaller.Analytics.DownloadingSetup(uri.ToString());
            if (m_Tester)
                s_Logger.LogInfo("Tester mode - downloading setup {0} version {1}", uri, SetupVersion);
            base.BeginDownload(uri, localPath);
            // A timer left from an earlier BeginDownload on this helper is dropped, so only the
            // latest download has a deadline.
            m_Timeout?.Dispose();
            // Reset calls CancelAsync, so a download still running ends as cancelled and reaches
            // Failed with ErrorDownloading.
            m_Timeout = new Timer(state => Reset(), null, m_TimeoutInMilliseconds, Timeout.Infinite);
        }

        protected override eDownloadState Completed(Uri uri, string localPath)
        {
            m_Timeout?.Dispose();
            // SHA1 is hashed only when MD5 matched, and a checksum left empty skips its check.
            if (!Matches(MD5.Create(), localPath, SetupChecksumMD5) || !Matches(SHA1.Create(), localPath, SetupChecksumSHA1))
            {
                s_Logger.LogError("Setup package {0} does not match its checksums", localPath);
                // Set here because Failed changes FinishType only for ErrorDownloading, so
                // ErrorCheckSum keeps ChecksumError.
                m_IxneviaInstaller.FinishType = eInstallerFinishTypes.ChecksumError;
                return eDownloadState.ErrorCheckSum;
            }

            m_IxneviaInstaller.Analytics.SendSetupDownloadAverage(uri.ToString(), FileDownloadProgress.AverageDownloadRate);
            m_IxneviaInstaller.Analytics.SendSetupDownloadBandwidth(uri.ToString(), (int)FileDownloadProgress.BytesReceived);

            string setupFolder = Path.GetDirectoryName(m_IxneviaInstaller.SetupSavedLocation);
            try
            {
                Directory.CreateDirectory(setupFolder);
                using (IArchive archive = SevenZipArchive.Open(localPath))
                {
                    // ExtractFullPath keeps the archive's folders under setupFolder, and Overwrite
                    // replaces files left by an earlier run.
                    foreach (IArchiveEntry entry in archive.Entries.Where(entry => !entry.IsDirectory))
                        entry.WriteToDirectory(setupFolder, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException || ex is SharpCompressException)
            {
                // The error is only logged; whether this step succeeded is decided below by the
                // file being there.
                s_Logger.LogErrorEx("Unable to extract the setup package", ex);
            }

            // Success rests only on SetupSavedLocation existing after extraction, whatever else
            // the archive held or failed to write.
            if (!File.Exists(m_IxneviaInstaller.SetupSavedLocation))
            {
                m_IxneviaInstaller.FinishType = eInstallerFinishTypes.SetupExtractError;
                return eDownloadState.ErrorExtracting;
            }
            return eDownloadState.FinishedSuccessfully;
        }

        protected override void Failed(Uri uri, eDownloadState state, string message)
        {
            m_Timeout?.Dispose();
            // Download errors, including the timeout's cancellation, become DownloadFailed; other
            // states leave FinishType as it was.
            if (state == eDownloadState.ErrorDownloading)
                m_IxneviaInstaller.FinishType = eInstallerFinishTypes.DownloadFailed;
            base.Failed(uri, state, message);
        }

        /// <summary>
        /// True when no checksum is given or the file's matches it (hex, any case).
        /// </summary>
        private static bool Matches(HashAlgorithm algorithm, string path, string expected)
        {
            if (string.IsNullOrEmpty(expected))
                return true;
            using (algorithm)
            using (FileStream stream = File.OpenRead(path))
            {
                // Each byte becomes two lowercase hex digits, so MD5 gives 32 characters and SHA1
                // gives 40; an uppercase expected value still matches.
                string actual = string.Concat(algorithm.ComputeHash(stream).Select(b => b.ToString("x2")));
                return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
