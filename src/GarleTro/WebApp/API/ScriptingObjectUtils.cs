/*
 * Utility calls for page script over COM: a check for another running installer, a folder picker,
 * opening a URL in the default browser and reading a file's contents. Each member forwards to the
 * utils delegate and returns its result.
 */
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using GarleTro.WebApp.API.Delegates;

namespace GarleTro.WebApp.API
{
    [ComVisibleAttribute(true)]
    public class ScriptingObjectUtils
    {
        private IScriptingObjectUtilsDelegate _delegate;

        public ScriptingObjectUtils(IScriptingObjectUtilsDelegate i_Delegate)
        {
            _delegate = i_Delegate;
        }

        #region Properties

        /// <summary>
        /// Evaluated on every read rather than stored.
        /// </summary>
        public bool InstallerAlreadyRunning
        {
            get
            {
                return _delegate.InstallerAlreadyRunning();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The empty-string default lets script leave out the picker description.
        /// </summary>
        public string OpenSelectFolderPicker(string description = "")
        {
            return _delegate.OpenSelectFolderPicker(description);
        }


        public bool OpenDefaultBrowser(string url)
        {
            return _delegate.OpenDefaultBrowser(url);
        }

        public string GetFileContent(string url)
        {
            return _delegate.GetFileContent(url);
        }

        #endregion
    }
}
