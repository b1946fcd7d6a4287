/*
 * Holds the values parsed from an installer tag, with defaults that stand for an untagged install,
 * and formats them for logging.
 */
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;

namespace GarleTro.Tagging
{
    public class TaggingData
    {
        public string Channel;
        public string ExtensionId;
        public int? PartnerId;
        public string Language;
        public bool NoAds;
        public string ThankYouPageUrl;
        public bool SelectedApp;
        public string AppName;
        public string RafToken;
        public string AppChannel;
        public string GUID;

        public URLParams UrlParams = new URLParams();

        public TaggingData()
        {
            // Channel starts as Regular, ExtensionId, PartnerId and Language as null, the flags as
            // false and the other strings as empty. TagExtract overwrites these only for keys the
            // tag carries, except several string fields that it sets to null when their key is
            // absent.
            Channel = "Regular";
            ExtensionId = null;
            PartnerId = null;
            Language = null;
            NoAds = false;
            ThankYouPageUrl = string.Empty;
            RafToken = string.Empty;
            SelectedApp = false;
            AppName = string.Empty;
            AppChannel = string.Empty;
            GUID = string.Empty;
        }

        public override string ToString()
        {
            // The log text covers every field except GUID, and it includes UrlParams through that
            // object's own ToString.
            return string.Format("Channel: {0}\r\nExtensionId: {1}\r\nPartnerId: {2}\r\nLanguage: {3}\r\nNoAds: {4}\r\nThank You: {5}\r\nSelectedApp: {6}\r\nAppName: {7}\r\nUTM: {8}\r\nRafToken: {9}\r\nAppChannel: {10}\r\n",
                Channel,
                ExtensionId,
                PartnerId,
                Language,
                NoAds,
                ThankYouPageUrl,
                SelectedApp,
                AppName,
                UrlParams.ToString(),
                RafToken,
                AppChannel);
        }
    }
}
