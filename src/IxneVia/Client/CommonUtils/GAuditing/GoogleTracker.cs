using System;
using System.Net;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.GAuditing
{
    /// <summary>
    /// Sends Google Analytics requests to the GA endpoint, or to the one the program's settings
    /// name.
    /// </summary>
    public class GoogleTracker
    {
        private const string k_GoogleAnalyticsUrl = "http://www.google-analytics.com/__utm.gif";
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly string m_Url;

        public GoogleTracker()
        {
            string configured = GarleTro.Properties.Settings.Default.GoogleAnalyticsUrl;
            m_Url = string.IsNullOrEmpty(configured) ? k_GoogleAnalyticsUrl : configured;
        }

        /// <summary>
        /// Sends the request in the background; a failure is logged.
        /// </summary>
        public Task FireTrackingEventAsync(GARequest i_Request)
        {
            string url = m_Url + "?" + i_Request.ToQueryString();
            return Task.Run(() =>
            {
                try
                {
                    using (WebClient client = new WebClient())
                        client.DownloadData(url);
                }
                catch (WebException ex)
                {
                    s_Logger.LogWarning("Google Analytics request failed: {0}", ex.Message);
                }
            });
        }
    }
}
