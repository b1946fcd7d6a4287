using System.Linq;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Level of severity of log key facts (shared by client and server logging)
    /// </summary>
    public enum LoggerSeverity
    {
        /// <summary>
        /// Indicates a failure in the system.
        /// May be expected by developer, but not by user.
        /// </summary>
        Critical = 0,
        /// <summary>
        /// Indicates an unexpected problem.
        /// For unhandled exceptions, unrecoverable bugs, etc.
        /// </summary>
        Error,
        /// <summary>
        /// Indicates a potential problem.
        /// For example, a problem that can be recovered from.
        /// </summary>
        Warning,
        /// <summary>
        /// General information about the internal state of the system.
        /// Not necesserily of interest to most people.
        /// </summary>
        Information,
        /// <summary>
        /// Detailed information about the internal state of the system.
        /// For complicated algorithms, debugging or other reasons.
        /// </summary>
        Verbose,

        /// <summary>
        /// MAX aliases Verbose (4), the highest value. Loops or range checks can use 0..MAX.
        /// </summary>
        MAX = Verbose
    }
}
