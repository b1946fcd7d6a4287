/*
 * Contract for server logging. Log takes the severity as an argument, while five shorthands each
 * fix one LoggerSeverity level, from Critical to Verbose. Custom values and process name are
 * optional and default to null.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public interface IServerLogger
    {
        /// <summary>
        /// Matches the argument order of ILogger's canonical Log and IOutputLogger's second Log
        /// overload.
        /// </summary>
        void Log(LoggerSeverity severity, string preview, string message, string subSystem, CustomValues customValues, string processName = null);
        void LogCritical(string preview, string message, string subSystem, CustomValues customValues = null, string processName = null);
        void LogError(string preview, string message, string subSystem, CustomValues customValues = null, string processName = null);        
        void LogWarning(string preview, string message, string subSystem, CustomValues customValues = null, string processName = null);        
        void LogInfo(string preview, string message, string subSystem, CustomValues customValues = null, string processName = null);
        void LogVerbose(string preview, string message, string subSystem, CustomValues customValues = null, string processName = null);
    }
}
