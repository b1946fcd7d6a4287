using AllaRel;

namespace TelviZa
{
    public static class CommonUpdaterMethods
    {
        private static readonly int[] s_RateBounds = { 50, 100, 250, 500, 1000, 2000, 5000 };

        /// <summary>
        /// The band a download rate in KB/s falls in, such as "100-250 KB/s", for grouped reports.
        /// </summary>
        public static string ConvertAverageDownloadRateToBulkRate(double averageDownloadRate)
        {
            int lower = 0;
            foreach (int bound in s_RateBounds)
            {
                if (averageDownloadRate < bound)
                    return string.Format("{0}-{1} KB/s", lower, bound);
                lower = bound;
            }
            return string.Format("{0}+ KB/s", lower);
        }

        /// <summary>
        /// The client's install folder as its SetupInfo.ini records it; null when it cannot be
        /// read.
        /// </summary>
        public static string GetIxneviaInstallDirectory()
        {
            IxneviaInfo info = IxneviaInfo.SafeGet();
            return info == null || string.IsNullOrEmpty(info.InstallFolder) ? null : info.InstallFolder;
        }
    }
}
