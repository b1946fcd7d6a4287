using System.Diagnostics;
using Microsoft.Win32;

namespace GarleTro.ThankYouPage
{
    /**
	* Class to find set the default browser available to the operating system
	* 
	* Uses the BrowserInfo class to launch the browser.
	*
	* Default browser settings on windows are stored in the windows registry,
	* under a registry key called "Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"
	* 
	* In this registry key there is an item called "Progid" that contains the default browser's information.
	* A browser's registered name (UWP), or a name prefixed with "ie." (internet explorer) or "FIREFOX." (firefox) etc...
	* More information can be obtained on the web about this key.
	*/
    public static class BrowserLookup
    {

        #region Fields

        /// <summary>
        /// A per-user key. Its Progid value names the handler chosen for http links.
        /// </summary>
        private const string kUrlAssociationsHttpRegistryKey = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        private const string kProgramIdValue = "Progid";

        /// <summary>
        /// Read once when the class loads. It builds the absolute cmd.exe path for the edge entry.
        /// </summary>
        private static string kWinDir = System.Environment.GetEnvironmentVariable("windir");

        /// <summary>
        /// Order matters, because GetRegisteredDefault and GetActive both return the first matching
        /// entry. The edge entry starts the microsoft-edge: protocol through cmd "start", so its
        /// url is caret-escaped. Its "appx" substring matches any Progid that contains appx.
        /// </summary>
        private static BrowserInfo[] _browsersInfo = new[] {
            new BrowserInfo {
                browserName = "chrome",
                identificationProcessName = "chrome",
                executionInfo = new ProcessStartInfo {
                    ErrorDialog = false,
                    FileName = "chrome.exe",
                    Arguments = "{0}"
                },
                programIdContainsValue = "chrome"
            },
            new BrowserInfo {
                browserName = "opera",
                identificationProcessName = "opera",
                executionInfo = new ProcessStartInfo {
                    ErrorDialog = false,
                    FileName = "opera.exe",
                    Arguments = "{0}"
                },
                programIdContainsValue = "opera"
            },
            new BrowserInfo {
                browserName = "firefox",
                identificationProcessName = "firefox",
                executionInfo = new ProcessStartInfo {
                    ErrorDialog = false,
                    FileName = "firefox.exe",
                    Arguments = "{0}"
                },
                programIdContainsValue = "firefox"
            },
            new BrowserInfo {
                browserName = "edge",
                identificationProcessName = "microsoftedge",
                executionInfo = new ProcessStartInfo {
                    ErrorDialog = false,
                    FileName = kWinDir + @"\system32\cmd.exe",
                    Arguments = "/c \"start microsoft-edge:{0}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                },
                programIdContainsValue = "appx"
            },
            new BrowserInfo {
                browserName = "internet explorer",
                identificationProcessName = "iexplore",
                executionInfo = new ProcessStartInfo { 
                    ErrorDialog = false,
                    FileName = "iexplore.exe",
                    Arguments = "{0}"
                },
                programIdContainsValue = "ie.http"
            },
            new BrowserInfo {
                browserName = "safari",
                identificationProcessName = "safari",
                executionInfo = new ProcessStartInfo {
                    ErrorDialog = false,
                    FileName = "safari.exe",
                    Arguments = "{0}"
                },
                programIdContainsValue = "safari"
            },
        };

        #endregion

        #region Public Methods

        /**
         * Get browser that matches the default browser setting needed.
         * 
         * Returns the browser with its ProcessStartInfo for calling the default
         * browser of the system.
         */
        public static BrowserInfo GetRegisteredDefault() {
            // Returns null when the key is missing, when Progid is missing, or when no entry's
            // substring appears in the Progid.
            BrowserInfo result;
            using ( RegistryKey key = Registry.CurrentUser.OpenSubKey( kUrlAssociationsHttpRegistryKey ) ) {
                if ( key == null ) {
                    result = null;
                    return result;
                }

                object value = key.GetValue( kProgramIdValue );
                if ( value == null ) {
                    result = null;
                    return result;
                }

                foreach ( BrowserInfo browser in _browsersInfo ) {
                    // Both sides are lowercased, so the match ignores case. For example, a Progid
                    // of "ChromeHTML" matches "chrome".
                    string progId = value.ToString().ToLower() ;
                    string contains = browser.programIdContainsValue.ToLower();
                    
                    if ( progId.Contains(contains) ) {
                        result = browser;
                        return result;
                    }
                }

                result = null;
                return result;
            }
        }

        /**
         * Get current active browser.
         * 
         * Returns the current active (focused) browser or 
         * null if there's no active browser.
         */
        public static BrowserInfo GetActive() {
            // Picks the first entry in table order that has any running process, not the focused
            // window. Returns null when none of them run.
            foreach ( BrowserInfo browser in _browsersInfo ) {
                if ( IsActive( browser ) ) {
                    return browser;
                }
            }

            return null;
        }

        /**
         * Check if the given browser is the current active (focused) browser.
         * 
         * Returns true if it's the active one.
         */
        public static bool IsActive( BrowserInfo browserInfo ) {
            if ( browserInfo == null ) {
                return false;
            }

            try {
                // Process names are given without ".exe". Any exception while listing processes
                // counts as not running.
                Process[] procs = Process.GetProcessesByName( browserInfo.identificationProcessName );
                return procs.Length > 0;
            } 
            catch ( System.Exception ) {
                return false;
            }
            
        } 

        #endregion
    }
}
