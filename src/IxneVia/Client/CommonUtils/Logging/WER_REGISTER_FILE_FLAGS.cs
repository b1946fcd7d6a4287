/*
 * Flags for registering a file with Windows Error Reporting.
 */
using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    [Flags]
    public enum WER_REGISTER_FILE_FLAGS  : int
    {
        /// <summary>
        /// 3 is the two flags below ORed together.
        /// </summary>
        WER_FILE_TYPE_MAX           = 0x00000003,
        WER_FILE_DELETE_WHEN_DONE   = 0x00000001,
        WER_FILE_ANONYMOUS_DATA     = 0x00000002
    };
}
