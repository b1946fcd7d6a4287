/*
 * A closed set of exit reasons, each carrying the label sent with the exit analytics event;
 * reasons are compared by reference and read as text only through the explicit cast.
 */
namespace GarleTro.Enums
{
    /// <summary>
    /// Why the installer exits; converts explicitly to the label of the exit analytics event.
    /// </summary>
    public sealed class ExitReason
    {
        public static readonly ExitReason Empty = new ExitReason(string.Empty);
        public static readonly ExitReason CancelledAfterStartingDownload = new ExitReason("Cancelled after starting to download");
        public static readonly ExitReason CancelledBeforeDownload = new ExitReason("Cancelled before download");
        public static readonly ExitReason ChecksumError = new ExitReason("Checksum Error");
        public static readonly ExitReason DownloadFailed = new ExitReason("Download Failed");
        public static readonly ExitReason InstallationFailed = new ExitReason("Installation Failed");
        public static readonly ExitReason InstalledSuccessfully = new ExitReason("Installed Successfully");
        public static readonly ExitReason LocalAppDataWritePermissionsError = new ExitReason("LocalAppData Write Permissions Error");
        public static readonly ExitReason SetupExtractError = new ExitReason("Setup Extract Error");

        private readonly string m_Label;

        /// <summary>
        /// Private, so the static fields are the only instances there can be.
        /// </summary>
        private ExitReason(string label)
        {
            m_Label = label;
        }

        public bool IsEmpty()
        {
            return m_Label.Length == 0;
        }

        /// <summary>
        /// Explicit, so a reason never becomes text by accident; casting a null reason throws
        /// NullReferenceException.
        /// </summary>
        public static explicit operator string(ExitReason reason)
        {
            return reason.m_Label;
        }
    }
}
