/*
 * Defines severity levels numbered upward from 0, so lower values mean more severe.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public enum LoggerSeverityInRegistry
    {
        Critical = 0,
        /// <summary>
        /// Unassigned members count on from Critical, ending with Verbose at 5.
        /// </summary>
        Error,
        Warning,
        Information,
        PermVerbose,
        Verbose,
    }
}
