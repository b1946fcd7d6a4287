using System.Diagnostics;

namespace GarleTro.ThankYouPage
{
    /**
     * class that holds information on how to launch a browser
     * through path and a process name
     */
    public class BrowserInfo
    {
        public string browserName;

        /**
         * process name used to identify when a browser is active
         */
        public string identificationProcessName;

        /**
         * The value of the identifying regitry value should contain this value.
         */
        public string programIdContainsValue;

        /// <summary>
        /// Template whose FileName and Arguments are format strings taking the url as {0}.
        /// </summary>
        public ProcessStartInfo executionInfo;
    }
}
