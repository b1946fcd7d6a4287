/*
 * Contract for one log output destination. It has two Log overloads, plus Close and Flush.
 * Severity is read-only, while a memory statistics provider can be assigned.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Represents a log output destination
    /// </summary>
    public interface IOutputLogger
    {
        void Log(string i_Title, string i_Message, LoggerSeverity i_Severity, bool i_AddMemoryStamp);
        /// <summary>
        /// Takes the same arguments as ILogger's canonical Log, plus an optional process name.
        /// </summary>
        void Log(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues, string processName = null);
        void Close();
        void Flush();

        ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }
        LoggerSeverity Severity { get; }
    }
}
