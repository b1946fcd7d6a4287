/*
 * A service contract for JSON requests. ActualSend sends a JObject to a URL with a chosen
 * APIMethod and returns the reply. ConvertResultFromJSon turns a reply into an eAPIResult and an
 * exception.
 */
using System;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.API
{
    public interface IIxneviaAPIService
    {
        string GoogleAnalyticsId { get; }

        string MachineGuid { get; }

        string StoreAPIServerBaseURL { get; set; }

        /// <summary>
        /// If the optional arguments are left out, the timeout is 5000, i_UseHttps is false and no
        /// auth token is passed.
        /// </summary>
        JObject ActualSend(string i_URL, JObject i_Data, APIMethod i_Method, int i_Timeout = 5000, bool i_UseHttps = false, AuthToken authToken = null);
        string GetApiPath(string i_Command, string i_ApiUrlOverride = null);
        eAPIResult ConvertResultFromJSon(JObject i_Json, out System.Exception ex);
        string RegisterSignatureAdmin(string token);
        InstallInfo InstallInfo { get; }
    }
}
