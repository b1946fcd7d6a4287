/*
 * Opens a thank-you page in a browser after adding the machine id and, if present, the extension
 * id to its query. Run first rewrites the Url on the shared ThankYouPageParams and then chooses
 * how to launch. It uses the default handler if the registered default browser looks active,
 * otherwise another active browser, and the default handler again as the last fallback. The params
 * object passed to the constructor is changed in place, so its Url holds the rewritten address
 * after Run.
 */
using System;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System.Web;

namespace GarleTro.ThankYouPage
{
    public class ThankYouPageHandler
    {
        private readonly string kMuidUrlParam = "muid";
        private readonly string kExtensionIdUrlParam = "extensionId";
        private ThankYouPageParams _thankYouPageParams;
        private ILogger _logger = LogHelper.GetLogger(false);

        public ThankYouPageHandler(ThankYouPageParams pageParams)
        {
            _thankYouPageParams = pageParams;
        }

        public bool Run()
        {
            // With no params or no Url there is nothing to open, so Run returns false without
            // starting a browser.
            if (String.IsNullOrEmpty(_thankYouPageParams?.Url))
            {
                return false;
            }

            AddUrlParams();

            string url = _thankYouPageParams.Url;

            BrowserInfo registeredDefaultBrowser = BrowserLookup.GetRegisteredDefault();

            if (registeredDefaultBrowser == null)
            {
                _logger.LogInfo("Couldn't detect default browser");
            }
            else
            {
                _logger.LogInfo($"Default browser detected: {registeredDefaultBrowser.browserName}");
            }

            // A running default browser is reached through the default handler. Otherwise a
            // running browser is preferred, and the default handler is the fallback when none is
            // found or launching it fails.
            if (BrowserLookup.IsActive(registeredDefaultBrowser))
            {
                _logger.LogInfo("Default seems to be active - launching via default handler");
                return BrowserLauncher.Launch(url);
            }
            else
            {
                BrowserInfo activeBrowser = BrowserLookup.GetActive();

                if (activeBrowser == null)
                {
                    _logger.LogInfo("No active browser found - launching via default handler");
                    return BrowserLauncher.Launch(url);
                }
                else
                {
                    _logger.LogInfo($"{activeBrowser.browserName} was found active, trying to launch it ...");

                    if (!BrowserLauncher.Launch(url, activeBrowser))
                    {
                        _logger.LogInfo("Failed to launch active browser, launching default");
                        return BrowserLauncher.Launch(url);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        private void AddUrlParams()
        {
            try
            {
                // new Uri throws on a relative or malformed Url. The catch then leaves Url as it
                // was, and Run opens it unchanged.
                Uri uri = new Uri(_thankYouPageParams.Url);
                var query = HttpUtility.ParseQueryString(uri.Query ?? string.Empty);

                // Add MUID
                query.Add(kMuidUrlParam, IxneviaInfoBase.ReadMachineUniqueIdFromRegistry());

                // Add ExtensionId (if available)
                if (!string.IsNullOrEmpty(_thankYouPageParams.ExtensionId))
                {
                    query.Add(kExtensionIdUrlParam, _thankYouPageParams.ExtensionId);
                }

                // builds the final url
                _thankYouPageParams.Url = string.Format("{0}?{1}{2}", uri.GetLeftPart(UriPartial.Path), query.ToString(), uri.Fragment);

                _logger.LogInfo("Thank you url with query: " + _thankYouPageParams.Url);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to add URL params", e);
            }
        }
    }
}
