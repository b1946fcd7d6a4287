/*
 * Turns the installer's tag, passed as the first command-line argument, into a TaggingData object.
 * The tag is read as a URL query string, and each known key fills one field, with some values
 * parsed or normalised on the way. Empty input, a tag starting with ERROR:, or any exception ends
 * parsing early. In each of these cases the object is returned as it stands, starting from the
 * TaggingData defaults, so callers get a result rather than an exception from parsing.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.Tagging;

namespace GarleTro.tagging
{
    public class TagExtract
    {
        static private ILogger _logger = LogHelper.GetLogger(false);

        static public GarleTro.Tagging.TaggingData Extract(string[] command_line_args)
        {
            GarleTro.Tagging.TaggingData retVal = new GarleTro.Tagging.TaggingData();

            try
            {
                string tag = "";

                // Only the first argument is looked at. A null or empty array leaves tag empty, so
                // the next check returns the defaults.
                if (command_line_args != null && command_line_args.Length != 0)
                {
                    tag = command_line_args[0];
                    _logger.LogInfo("Tag args result: " + tag);
                }

                if (tag.Length == 0)
                {
                    _logger.LogInfo("No tagging information found");
                    return retVal;
                }

                // An ERROR: prefix means the tag text is a failure message rather than data. The
                // untagged-file message is logged as info and any other as a warning, and both
                // return the defaults.
                if (tag.StartsWith("ERROR: Failed to extract tag from file"))
                {
                    _logger.LogInfo("File was not tagged");
                    return retVal;
                }
                else if (tag.StartsWith("ERROR:"))
                {
                    _logger.LogWarning("Error retrieving tag:" + tag);
                    return retVal;
                }

                // The tag is key=value pairs joined by &, for example Channel=X&Partner=12&Sel=1.
                // Get returns null for a missing key, so when a key is absent the plain
                // assignments below replace the empty-string defaults of fields such as RafToken,
                // AppName, ThankYouPageUrl and GUID with null.
                NameValueCollection vars = System.Web.HttpUtility.ParseQueryString(tag);

                string channel = vars.Get("Channel");
                // Only Channel is guarded against a missing key, so it keeps the default Regular.
                if (channel != null) retVal.Channel = channel;

                string partnerId = vars.Get("Partner");
                int number;
                // A missing or non-numeric Partner leaves PartnerId null; Partner=12 gives 12.
                if (!string.IsNullOrEmpty(partnerId) && int.TryParse(partnerId, out number))
                {
                    retVal.PartnerId = number;
                }

                retVal.ExtensionId = vars.Get("Extension");
                retVal.Language = vars.Get("Language");

                string noAds = vars.Get("OEMNoAd");
                if (!string.IsNullOrEmpty(noAds))
                {
                    bool noAdsValue = false;

                    if (bool.TryParse(noAds, out noAdsValue) && noAdsValue) { // just to make sure we only set the flag on if we can successfuly parse true value in the string
                        retVal.NoAds = noAdsValue;
                    }
                }

                retVal.ThankYouPageUrl = vars.Get("Thanks");
                if (!string.IsNullOrEmpty(retVal.ThankYouPageUrl) && !retVal.ThankYouPageUrl.StartsWith("http")) {
                    retVal.ThankYouPageUrl = "http://" + retVal.ThankYouPageUrl;
                }

                retVal.RafToken = vars.Get("RafToken");
                retVal.AppChannel = vars.Get("AppChannel");

                //Selected app packing - we need to parse the information to know if this is a selected app or not
                string sel = vars.Get("Sel");
                if (!String.IsNullOrEmpty(sel)) {
                    retVal.SelectedApp = false;

                    // Sel=1 gives true and any other single character gives false. Longer values
                    // go through bool.TryParse, so True gives true, while yes fails to parse and
                    // writes false.
                    if (sel.Length == 1) {
                        retVal.SelectedApp = sel.Equals("1");
                    }
                    else {
                        Boolean.TryParse(sel, out retVal.SelectedApp);
                    }
                }
                retVal.AppName = vars.Get("Name");
                
                // UTM params
                retVal.UrlParams.Source = vars.Get("UtmSource");
                retVal.UrlParams.Medium = vars.Get("UtmMedium");
                retVal.UrlParams.Campaign = vars.Get("UtmCampaign");
                retVal.UrlParams.Term = vars.Get("UtmTerm");
                retVal.UrlParams.Content = vars.Get("UtmContent");
                retVal.UrlParams.Extra = vars.Get("Extra");
                retVal.UrlParams.Referrer = vars.Get("referer");

                // extension params
                retVal.GUID = vars.Get("GUID");
                retVal.ExtensionId = vars.Get("Extension");

                _logger.LogInfo("Tagger information:\r\n" + retVal.ToString());
            }
            catch (Exception e)
            {
                // A failure part way through keeps the fields already set and still returns the
                // object.
                _logger.LogWarning("Error while retrieving tag from installer: " + e.ToString());
            }

            return retVal;
        }
    }
}
