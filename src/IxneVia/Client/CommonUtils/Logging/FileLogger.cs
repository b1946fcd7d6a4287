/*
 * Implements the ILogger calls by turning each into text and appending it to one file. The
 * message-and-arguments, exception and structured overloads each build their text and end in
 * Write. Write stamps the time, thread and severity and serializes appends under one lock. IO and
 * access failures while writing are swallowed, so logging never throws those to callers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Writes every log item as one line (or more, for exceptions) to a file, appending.
    /// </summary>
    public class FileLogger : ILogger
    {
        /// <summary>
        /// Serializes appends from all threads using this instance, so lines from different threads
        /// are not interleaved.
        /// </summary>
        private readonly object m_Lock = new object();
        private readonly string m_FileName;

        public FileLogger(string i_FileName)
        {
            m_FileName = i_FileName;
        }

        public string FileName
        {
            get { return m_FileName; }
        }

        public ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }

        /// <summary>
        /// Always true, so callers that check it always build and send verbose messages.
        /// </summary>
        public bool LogVerboseEnabled
        {
            get { return true; }
        }

        public void Log(LoggerSeverity i_Severity, string i_Message, bool disable_mem, params object[] i_Args)
        {
            // Formats only when arguments are given, so a message containing braces and no
            // arguments is written literally rather than failing in string.Format.
            Write(i_Severity, i_Args == null || i_Args.Length == 0 ? i_Message : string.Format(i_Message, i_Args));
        }

        public void LogCritical(string i_Message, params object[] i_Args) { Log(LoggerSeverity.Critical, i_Message, false, i_Args); }
        public void LogError(string i_Message, params object[] i_Args) { Log(LoggerSeverity.Error, i_Message, false, i_Args); }
        public void LogWarning(string i_Message, params object[] i_Args) { Log(LoggerSeverity.Warning, i_Message, false, i_Args); }
        public void LogInfo(string i_Message, params object[] i_Args) { Log(LoggerSeverity.Information, i_Message, false, i_Args); }
        public void LogVerbose(string i_Message, params object[] i_Args) { Log(LoggerSeverity.Verbose, i_Message, false, i_Args); }
        public void LogVerboseFormat(string i_MessageForamt, params object[] i_Args) { Log(LoggerSeverity.Verbose, i_MessageForamt, false, i_Args); }

        public void LogVerboseFormatEx(Exception ex, string i_MessageForamt, params object[] i_Args)
        {
            // Unlike Log, this always formats, so braces in the format string must match the
            // arguments.
            LogVerboseEx(string.Format(i_MessageForamt, i_Args), ex);
        }

        /// <summary>
        /// The exception is appended through string concatenation, which uses its ToString,
        /// including type, message and stack trace; a null exception adds nothing after the space.
        /// </summary>
        public void LogCriticalEx(string i_Message, Exception ex) { Write(LoggerSeverity.Critical, i_Message + " " + ex); }
        public void LogErrorEx(string i_Message, Exception ex) { Write(LoggerSeverity.Error, i_Message + " " + ex); }
        public void LogWarningEx(string i_Message, Exception ex) { Write(LoggerSeverity.Warning, i_Message + " " + ex); }
        public void LogInfoEx(string i_Message, Exception ex) { Write(LoggerSeverity.Information, i_Message + " " + ex); }
        public void LogVerboseEx(string i_Message, Exception ex) { Write(LoggerSeverity.Verbose, i_Message + " " + ex); }

        public void Log(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues)
        {
            // Produces text like [Setup] Start: Unpacking (file=a.opk), with the custom values in
            // parentheses only when given.
            Write(i_Severity, string.Format("[{0}] {1}: {2}{3}", i_SubSystem, i_Preview, i_Message,
                i_CustomValues == null ? string.Empty : " (" + i_CustomValues + ")"));
        }

        public void LogCritical(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { Log(LoggerSeverity.Critical, i_Preview, i_Message, i_SubSystem, i_CustomValues); }
        public void LogError(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { Log(LoggerSeverity.Error, i_Preview, i_Message, i_SubSystem, i_CustomValues); }
        public void LogWarning(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { Log(LoggerSeverity.Warning, i_Preview, i_Message, i_SubSystem, i_CustomValues); }
        public void LogInfo(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { Log(LoggerSeverity.Information, i_Preview, i_Message, i_SubSystem, i_CustomValues); }
        public void LogVerbose(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { Log(LoggerSeverity.Verbose, i_Preview, i_Message, i_SubSystem, i_CustomValues); }

        /// <summary>
        /// Logs at Error level with the given message, which defaults to empty.
        /// </summary>
        public void HandleCatch(Exception i_Exception, string i_Message = "")
        {
            LogErrorEx(i_Message, i_Exception);
        }

        public void HandleClientHandledExceptionAsync(string i_Category, string i_Title, Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo)
        {
            // Writes the category, title and extra info with the exception at Error level.
            LogErrorEx(string.Format("{0}: {1} ({2})", i_Category, i_Title, i_ExtraInfo), i_Exception);
        }

        public void HandleClientUnhandledExceptionAsync(Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo)
        {
            // Unhandled exceptions are written at Critical level.
            LogCriticalEx("Unhandled exception (" + i_ExtraInfo + ")", i_Exception);
        }

        public void LogExceptionAsync(Exception i_Exception, string i_Message, string i_SubSystem, string i_VersionId, string i_ExtraInfo)
        {
            LogErrorEx(string.Format("[{0}] {1} ({2})", i_SubSystem, i_Message, i_ExtraInfo), i_Exception);
        }

        /// <summary>
        /// Each item is already appended to the file by Write, so nothing is buffered here.
        /// </summary>
        public void Flush()
        {
        }

        private void Write(LoggerSeverity i_Severity, string i_Text)
        {
            // Each line starts with an invariant yyyy-MM-dd HH:mm:ss.fff timestamp, then the
            // managed thread id in brackets and the severity's enum name. The text follows, ended
            // by a newline.
            string line = string.Format("{0} [{1}] {2} {3}{4}",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                Thread.CurrentThread.ManagedThreadId, i_Severity, i_Text, Environment.NewLine);
            lock (m_Lock)
            {
                try
                {
                    // The log folder is created on every write, so deleting it while running does
                    // not stop logging.
                    Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
                    File.AppendAllText(m_FileName, line);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
