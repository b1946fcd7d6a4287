/*
 * Talks to the vendor's servers with HttpWebRequest: install info and the games list are fetched
 * and parsed into result objects, counters are queued for a background thread or sent at once, and
 * tracking rows are posted through the nested Tracking class. Every call goes through Send, which
 * posts JSON when there is a body and issues a GET otherwise, and turns web, I/O,
 * unsupported-scheme and URI errors into null plus an eAPIResult instead of throwing. The base
 * URLs are fixed in the constructor, which also starts the counter thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.API
{
    /// <summary>
    /// The vendor's install API, analytics counters and tracking, as JSON over HTTP. Each base
    /// URL is the one given unless the program's settings name another.
    /// </summary>
    public class IxneviaAPI
    {
        /// <summary>
        /// 15000 ms, 15 seconds, applied as HttpWebRequest.Timeout to every call through Send.
        /// </summary>
        private const int k_TimeoutInMilliseconds = 15000;
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly string m_ApiUrl;
        private readonly string m_AnalyticsUrl;
        private readonly string m_AnalyticsNewUrl;
        private readonly string m_TrackingUrl;
        /// <summary>
        /// Unbounded first-in-first-out queue filled by EnqueueAddCounter and drained by the
        /// background thread; it is never marked complete, so the thread waits on it for the life
        /// of the process.
        /// </summary>
        private readonly BlockingCollection<JObject> m_Counters = new BlockingCollection<JObject>();

        public IxneviaAPI(string i_ApiUrl, string i_AnalyticsUrl, string i_AnalyticsNewUrl, string i_TrackingUrl)
        {
            GarleTro.Properties.Settings settings = GarleTro.Properties.Settings.Default;
            // For example an empty or missing InstallApiUrl setting leaves m_ApiUrl as i_ApiUrl;
            // any non-empty setting replaces it.
            m_ApiUrl = Configured(settings.InstallApiUrl, i_ApiUrl);
            m_AnalyticsUrl = Configured(settings.AnalyticsUrl, i_AnalyticsUrl);
            m_AnalyticsNewUrl = Configured(settings.AnalyticsNewUrl, i_AnalyticsNewUrl);
            m_TrackingUrl = Configured(settings.TrackingUrl, i_TrackingUrl);

            // A background thread does not keep the process alive, so counters still queued when
            // the application exits are not sent.
            Thread sender = new Thread(SendCounters) { IsBackground = true, Name = "IxneviaAPI counters" };
            sender.Start();
        }

        public string MachineGuid { get; set; }

        /// <summary>
        /// Asks what to install. A server that cannot be reached or answers with an error gives
        /// Result Error; a request the server refuses as bad gives ClientSideError.
        /// </summary>
        public InstallInfoResult GetInstallInfo(int i_PartnerId, string i_Channel, string i_ExtensionId, string i_AppChannel,
                                                string i_UrlOverride, string i_Language, string i_Detections, string i_SystemInfo)
        {
            // MachineGuid is read now, so a value set after this call does not reach this request.
            JObject request = new JObject
            {
                ["partnerId"] = i_PartnerId,
                ["channel"] = i_Channel,
                ["extensionId"] = i_ExtensionId,
                ["appChannel"] = i_AppChannel,
                ["language"] = i_Language,
                ["machineGuid"] = MachineGuid,
                ["detections"] = i_Detections,
                ["systemInfo"] = i_SystemInfo
            };

            eAPIResult failure;
            // A non-empty i_UrlOverride replaces the configured API base URL for this call only.
            string answer = Send(Combine(string.IsNullOrEmpty(i_UrlOverride) ? m_ApiUrl : i_UrlOverride, "installer/installinfo"), request, out failure);
            if (answer == null)
                return new InstallInfoResult { Result = failure };

            try
            {
                return JsonConvert.DeserializeObject<InstallInfoResult>(answer);
            }
            catch (JsonException ex)
            {
                s_Logger.LogErrorEx("Unreadable install info", ex);
                return new InstallInfoResult { Result = eAPIResult.Error };
            }
        }

        /// <summary>
        /// Where the current games list is; an empty GameListGzipURL when it cannot be told.
        /// </summary>
        public GameListResult CheckGameList(string i_Token, string i_Version, int i_PartnerId, int i_GameListVersion, string i_UrlOverride)
        {
            // The version is URL-escaped and null becomes empty; partnerId and gameListVersion are
            // plain integers in the query string.
            string url = Combine(string.IsNullOrEmpty(i_UrlOverride) ? m_ApiUrl : i_UrlOverride,
                string.Format("installer/gamelist?version={0}&partnerId={1}&gameListVersion={2}", Uri.EscapeDataString(i_Version ?? string.Empty), i_PartnerId, i_GameListVersion));

            eAPIResult failure;
            string answer = Send(url, null, out failure);
            try
            {
                // A failed call returns the failure from Send without attempting to parse; a null
                // body in the Send call above makes it a GET.
                return answer == null ? new GameListResult { Result = failure } : JsonConvert.DeserializeObject<GameListResult>(answer);
            }
            catch (JsonException ex)
            {
                s_Logger.LogErrorEx("Unreadable games list info", ex);
                return new GameListResult { Result = eAPIResult.Error };
            }
        }

        /// <summary>
        /// Queues a counter; a background thread sends the queue in order.
        /// </summary>
        public void EnqueueAddCounter(string i_Version, string i_UserName, int i_PartnerId, string i_CounterName, string i_Info,
                                      double value = 0, IDictionary<string, string> extra = null)
        {
            // The queued counter carries the newer analytics URL; AddCounterSync uses the older
            // one.
            m_Counters.Add(Counter(m_AnalyticsNewUrl, i_Version, i_UserName, i_PartnerId, i_CounterName, i_Info, value, extra));
        }

        /// <summary>
        /// Sends a counter before returning; a failure is logged.
        /// </summary>
        public void AddCounterSync(string i_Version, string i_UserName, int i_PartnerId, string i_CounterName, string i_Info,
                                   IDictionary<string, string> extra = null)
        {
            JObject counter = Counter(m_AnalyticsUrl, i_Version, i_UserName, i_PartnerId, i_CounterName, i_Info, 0, extra);
            eAPIResult failure;
            // Runs on the caller's thread and waits up to the timeout; the result is discarded, so
            // the caller learns nothing of a failure.
            Send((string)counter["url"], counter, out failure);
        }

        private JObject Counter(string i_BaseUrl, string i_Version, string i_UserName, int i_PartnerId, string i_CounterName, string i_Info,
                                double i_Value, IDictionary<string, string> i_Extra)
        {
            // The target URL is stored in the counter itself so a queued counter knows where to
            // go, and it also travels in the posted body. A null extra becomes a JSON null rather
            // than an empty object.
            return new JObject
            {
                ["url"] = Combine(i_BaseUrl, "counter"),
                ["version"] = i_Version,
                ["userName"] = i_UserName,
                ["partnerId"] = i_PartnerId,
                ["counterName"] = i_CounterName,
                ["info"] = i_Info,
                ["value"] = i_Value,
                ["machineGuid"] = MachineGuid,
                ["extra"] = i_Extra == null ? null : JObject.FromObject(i_Extra)
            };
        }

        private void SendCounters()
        {
            // Blocks while the queue is empty and sends counters one at a time in the order they
            // were queued; a failed send is logged by Send and the counter is not queued again.
            foreach (JObject counter in m_Counters.GetConsumingEnumerable())
            {
                eAPIResult failure;
                Send((string)counter["url"], counter, out failure);
            }
        }

        /// <summary>
        /// The answer's text, or null with the failure when the call failed.
        /// </summary>
        private string Send(string i_Url, JObject i_Body, out eAPIResult o_Failure)
        {
            // Starts as Success so a call that returns an answer reports Success.
            o_Failure = eAPIResult.Success;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(i_Url);
                request.Timeout = k_TimeoutInMilliseconds;
                request.Accept = "application/json";
                // With a body the request is a POST of compact JSON in UTF-8; without one it stays
                // a GET.
                if (i_Body != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    byte[] body = Encoding.UTF8.GetBytes(i_Body.ToString(Formatting.None));
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                // Only a response with a 4xx status counts as the client's fault: 404 gives
                // ClientSideError, while 500, a timeout or a failed connection, which has no
                // response, gives Error.
                o_Failure = response != null && (int)response.StatusCode >= 400 && (int)response.StatusCode < 500 ? eAPIResult.ClientSideError : eAPIResult.Error;
                s_Logger.LogWarning("Call to " + i_Url + " failed: " + ex.Message);
                return null;
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is UriFormatException)
            {
                // I/O errors, an unsupported URI scheme and a malformed URL count as
                // ClientSideError; other exception types are not caught here.
                o_Failure = eAPIResult.ClientSideError;
                s_Logger.LogWarning("Call to " + i_Url + " failed: " + ex.Message);
                return null;
            }
        }

        private static string Combine(string i_BaseUrl, string i_Path)
        {
            // Exactly one slash joins the parts: base 'api/' or 'api' with path 'counter' both
            // give 'api/counter'. A null base throws NullReferenceException.
            return i_BaseUrl.TrimEnd('/') + "/" + i_Path;
        }

        private static string Configured(string i_Setting, string i_Default)
        {
            // A null or empty setting falls back to the value passed to the constructor.
            return string.IsNullOrEmpty(i_Setting) ? i_Default : i_Setting;
        }

        public static class Tracking
        {
            /// <summary>
            /// Sends one tracking row. With handleNoInternetAndAPIDown a failed send is only
            /// logged; without it the failure is thrown.
            /// </summary>
            public static void InsertStats(IxneviaAPI api, string key, string value, int duration, object oPayLoad,
                                           eIxneviaTracking optrackingType, int versionNumber, string kit, bool handleNoInternetAndAPIDown)
            {
                JObject row = new JObject
                {
                    ["key"] = key,
                    ["value"] = value,
                    ["duration"] = duration,
                    ["payload"] = oPayLoad == null ? null : JToken.FromObject(oPayLoad),
                    ["trackingType"] = (int)optrackingType,
                    ["versionNumber"] = versionNumber,
                    ["kit"] = kit,
                    ["machineGuid"] = api.MachineGuid
                };

                eAPIResult failure;
                // The nested class reaches the instance's private Send and tracking URL directly;
                // the thrown WebException names the eAPIResult, for example 'Tracking row was not
                // sent: Error'.
                if (api.Send(Combine(api.m_TrackingUrl, "stats"), row, out failure) == null && !handleNoInternetAndAPIDown)
                    throw new WebException("Tracking row was not sent: " + failure);
            }
        }
    }
}
