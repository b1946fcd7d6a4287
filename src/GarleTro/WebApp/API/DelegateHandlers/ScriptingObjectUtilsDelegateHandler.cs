/*
 * Gives the page folder selection, browser launching, a running-instance check, and reading of
 * files under the installer's app folder. GetFileContent resolves the requested path and, through
 * IsWithinFolder, refuses anything outside that folder.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.WebApp.API.Delegates;
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace GarleTro.WebApp.API.DelegateHandlers
{
    public class ScriptingObjectUtilsDelegateHandler : IScriptingObjectUtilsDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        private readonly string _appPath;

        public ScriptingObjectUtilsDelegateHandler(string path)
        {
            _appPath = Path.Combine(path, "app");
        }

        public bool InstallerAlreadyRunning()
        {
            return InstallerSingletonMutex.InstallerAlreadyRunning(true, true);
        }

        /// <summary>
        /// Returns an empty string when the dialog is not confirmed; an empty description keeps the
        /// dialog's default text.
        /// </summary>
        public string OpenSelectFolderPicker(string description)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.ShowNewFolderButton = true;

            if (!String.IsNullOrEmpty(description))
            {
                folderDlg.Description = description;
            }                       

            if (folderDlg.ShowDialog() != DialogResult.OK)
            {
                return "";
            }
            return folderDlg.SelectedPath;
        }

        public bool OpenDefaultBrowser(string url)
        {
            try
            {
                ProcessHelper.Start(new ProcessStartInfo(url));
                return true;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"failed launching default browser for: {url}", e);
                return false;
            }
        }

        /// <summary>
        /// Refused, missing and unreadable files all give an empty string, the same as an empty
        /// file.
        /// </summary>
        public string GetFileContent(string path)
        {
            try
            {
                // GetFullPath collapses dot segments before the check; e.g. with base C:\I\app,
                // ../x.txt becomes C:\I\x.txt and is refused. An absolute path replaces the base
                // in Combine and is checked the same way.
                string basePath = Path.GetFullPath(_appPath);
                string fullPath = Path.GetFullPath(Path.Combine(basePath, path));
                if (!IsWithinFolder(basePath, fullPath))
                {
                    _logger.LogWarning($"getFileContent: path outside app folder: {path}");
                    return String.Empty;
                }
                if (!File.Exists(fullPath))
                {
                    _logger.LogWarning($"getFileContent: file not found: {fullPath}");
                    return String.Empty;
                }
                return File.ReadAllText(fullPath);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"failed reading file content {path}", e);
            }
            return String.Empty;
        }

        private static bool IsWithinFolder(string basePath, string fullPath)
        {
            // The trailing separator stops a sibling such as C:\I\app2 from matching C:\I\app, and
            // the base folder itself does not match. The comparison ignores case.
            string prefix = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
