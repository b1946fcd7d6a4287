using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    // NOTE: Values for Logging groups must be powers of 2 (1,2,4,8...) because [Flags]
    [Flags]
    public enum eLogAttachmentOptions
    {
        /// <summary>
        /// Each single option is one bit (1 &lt;&lt; n). Groups are sums of distinct bits, so +
        /// works the same as |.
        /// </summary>
        None = 0,
        TraceTextFile = 1 << 0,
        LogFiles = 1 << 1,
        OverlayTraceFile = 1 << 2,
        DXDiag = 1 << 3,
        MSILogs = 1 << 4,
        InstallerTraceFile = 1 << 5,
        Twitch = 1 << 6,
        ApplicationScreenshots = 1 << 7,
        Updater = 1 << 8,
        Apps = 1 << 9, 

        // Technical logging groups
        Benchmarking = LogFiles + OverlayTraceFile + Apps + MSILogs + InstallerTraceFile + Twitch + ApplicationScreenshots + Updater,
        /// <summary>
        /// Benchmarking is 2+4+16+32+64+128+256+512 = 1014, and this is double that, 2028.
        /// </summary>
        Perforamnce = Benchmarking * 2,

        // Other logging groups
        AllClient = (1 << 11) - 1,

        /// <summary>
        /// AllClient is (1 &lt;&lt; 11) - 1 = 2047, which sets bits 0 through 10. All has the same
        /// value.
        /// </summary>
        All = AllClient

    };
}
