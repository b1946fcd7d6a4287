using System;
using System.Diagnostics;
using System.Text;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.ThankYouPage
{
    /// <summary>
    /// Opens a url through the shell or through a browser template from BrowserLookup.
    /// Process.Start failures are logged and reported as false.
    /// </summary>
    public class BrowserLauncher {
        #region Fields

        private static ILogger _logger = LogHelper.GetLogger( false );

        /// <summary>
        /// cmd.exe treats these characters specially, so each one gets a caret in front. The caret
        /// is listed too, so a literal ^ becomes ^^.
        /// </summary>
        private const string kCommandShellSpecialCharacters = "^&|<>()%\"!";

        #endregion

        #region Public Methods

        /**
         * Launches the default browser with the specified url
         * 
         * url - url to launch on the default browser.
         * 
         * Returns a boolean where True means the launching was successfull
         * and false that was not.
         */
        public static bool Launch( string url ) {
            // UseShellExecute keeps its .NET Framework default, so the shell opens the url with
            // its registered handler. Turning ErrorDialog off means a failure shows no message
            // box.
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.ErrorDialog = false;
            processStartInfo.FileName = url;
            ProcessStartInfo execInfo = processStartInfo;

            try {
                Process.Start( execInfo );
                return true;
            }
            catch ( Exception ex ) {
                _logger.LogErrorEx( "Failed to launch", ex );
                return false;
            }
        }

        /**
         * Launches given browser with the specified url
         * 
         * url - url to launch on the default browser.
         * browserInfo - Information on how to launch the browser.
         * 
         * Returns a boolean where True means the luncing was successfull
         * and false that was not.
         * 
         */
        public static bool Launch( string url, BrowserInfo browserInfo ) {
            ProcessStartInfo template = browserInfo.executionInfo;
            // A fresh object is filled so the shared template in the static table is never changed
            // by a url.
            ProcessStartInfo info = new ProcessStartInfo();
            info.ErrorDialog = template.ErrorDialog;
            info.CreateNoWindow = template.CreateNoWindow;
            info.UseShellExecute = template.UseShellExecute;

            string argument = url;
            // Only cmd.exe templates get caret escaping, and only in Arguments. FileName is
            // formatted with the raw url.
            if ( template.FileName != null && template.FileName.EndsWith( "cmd.exe", StringComparison.OrdinalIgnoreCase ) ) {
                argument = EscapeForCommandShell( url );
            }

            // Both template strings go through string.Format with the url as {0}, so literal
            // braces in a template must be doubled.
            info.FileName = string.Format( template.FileName, url );
            info.Arguments = string.Format( template.Arguments, argument );

            try {
                Process.Start( info );
                return true;
            }
            catch ( Exception ex ) {
                _logger.LogErrorEx( "Failed to launch", ex ); 
                return false;
            }
        }
        #endregion

        #region Private Methods

        private static string EscapeForCommandShell( string value ) {
            if ( string.IsNullOrEmpty( value ) ) {
                return value;
            }

            // For example, "a&b" becomes "a^&b".
            StringBuilder builder = new StringBuilder( value.Length );
            foreach ( char c in value ) {
                if ( kCommandShellSpecialCharacters.IndexOf( c ) >= 0 ) {
                    builder.Append( '^' );
                }
                builder.Append( c );
            }

            return builder.ToString();
        }

        #endregion
    }
}
