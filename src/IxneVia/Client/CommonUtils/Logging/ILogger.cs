using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Represents the Ixnevia log facility.
    /// Generally, provides methods for logging traces / events, full exceptions, and more.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Format-style entry point; i_Args are the format arguments for i_Message. The Log
        /// overload with preview, message and subsystem is the canonical one.
        /// </summary>
        void Log(LoggerSeverity i_Severity, string i_Message, bool disable_mem, params object[] i_Args);
        /// <summary>
        /// Shortcuts for each severity that take a format string with arguments.
        /// </summary>
        void LogCritical(string i_Message, params object[] i_Args);
        void LogError(string i_Message, params object[] i_Args);
        void LogWarning(string i_Message, params object[] i_Args);
        void LogInfo(string i_Message, params object[] i_Args);
        void LogVerbose(string i_Message, params object[] i_Args);
        /// <summary>
        /// Same shape as LogVerbose. The parameter name is spelled as it appears.
        /// </summary>
        void LogVerboseFormat(string i_MessageForamt, params object[] i_Args);
        /// <summary>
        /// Adds an exception to a formatted verbose message.
        /// </summary>
        void LogVerboseFormatEx(Exception ex, string i_MessageForamt, params object[] i_Args);

        /// <summary>
        /// Severity shortcuts that pair a message with an exception.
        /// </summary>
        void LogCriticalEx(string i_Message, Exception ex);
        void LogErrorEx(string i_Message, Exception ex);
        void LogWarningEx(string i_Message, Exception ex);
        void LogInfoEx(string i_Message, Exception ex);
        void LogVerboseEx(string i_Message, Exception ex);

        /// <summary>
        /// The canonical log function.
        /// </summary>
        /// <param name="i_Severity">Indicates the severity of the log item</param>
        /// <param name="i_Preview">Summary of log item</param>
        /// <param name="i_Message">Full description of log item</param>
        /// <param name="i_SubSystem">Source of log item (on server)</param>
        /// <param name="i_CustomValues">Additional debug data</param>
        void Log(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues);

        /// <summary>
        /// Shortcuts for the canonical Log; i_CustomValues is optional and defaults to null.
        /// </summary>
        void LogCritical(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogError(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogWarning(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogInfo(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogVerbose(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);

        /// <summary>
        /// Logs an unhandled, caught exception.
        /// </summary>
        /// <param name="i_Exception"></param>
        /// <param name="i_Message"></param>
        void HandleCatch(Exception i_Exception, string i_Message = "");

        /// <summary>
        /// Logs and sends a client side handled exception
        /// </summary>
        /// <param name="i_Exception">The exception to be sent.</param>
        /// <param name="i_ScreenWidth">Screen width</param>
        /// <param name="i_ScreenHeight">Screen height</param>
        /// <param name="i_VersionId">Client version. Will be set automatically if left null</param>
        /// <param name="i_InGame">True if the exception occured while in-game</param>
        /// <param name="i_LastGame">(Optional) The game ID of the last played game</param>
        /// <param name="i_ExtraInfo">(Optional) Extra information</param>
        void HandleClientHandledExceptionAsync(string i_Category, string i_Title, Exception i_Exception,
                                               int i_ScreenWidth, int i_ScreenHeight, string i_VersionId,
                                               bool i_InGame, string i_LastGame, string i_ExtraInfo);

        /// <summary>
        /// Logs and sends a client side unhandled exception
        /// </summary>
        /// <param name="i_Exception">The exception to be sent.</param>
        /// <param name="i_ScreenWidth">Screen width</param>
        /// <param name="i_ScreenHeight">Screen height</param>
        /// <param name="i_VersionId">Client version. Will be set automatically if left null</param>
        /// <param name="i_InGame">True if the exception occured while in-game</param>
        /// <param name="i_LastGame">(Optional) The game ID of the last played game</param>
        /// <param name="i_ExtraInfo">(Optional) Extra information</param>
        void HandleClientUnhandledExceptionAsync(Exception i_Exception,
                                                 int i_ScreenWidth, int i_ScreenHeight, string i_VersionId,
                                                 bool i_InGame, string i_LastGame, string i_ExtraInfo);


        /// <summary>
        /// Logs a client-side caught exception.
        /// </summary>
        /// <param name="i_Exception"></param>
        /// <param name="i_Message"></param>
        /// <param name="i_SubSystem"></param>
        /// <param name="i_VersionId"></param>
        /// <param name="i_ExtraInfo"></param>
        void LogExceptionAsync(Exception i_Exception, string i_Message, string i_SubSystem, string i_VersionId, string i_ExtraInfo);

        /// <summary>
        /// (optional) Memory statistics provider.
        /// </summary>
        /// <remarks>
        /// Shouldn't be assigned using shared logger instance.
        /// </remarks>
        ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }

        /// <summary>
        /// True if there are subscribers interested in logging verbose logs, otherwise false.
        /// </summary>
        /// <remarks>
        /// When in doubt, use this as a condition for extensive logging, for example:
        /// Instead of:
        /// logger.LogVerbose("My string is: " + myString);
        ///
        /// Use:
        /// if (logger.LogVerboseEnabled) {
        ///     logger.LogVerbose("My string is: " + myString);
        /// }
        /// </remarks>
        bool LogVerboseEnabled { get; }

        /// <summary>
        /// Ensures that all logs are saved (thread safe).
        /// </summary>
        /// <remarks>
        /// Usefull to make sure all the logs are properly saved upon a catastrophic exit or disallow other thread/process from reading an unflushed log file.
        /// </remarks>
        void Flush();
    }
}
