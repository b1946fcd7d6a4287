/*
 * Answers the page's read-only queries from the installer and its options. Objects are returned as
 * JSON strings. A null object and any serialization failure are both mapped to null, so the page
 * sees a missing value rather than the text null.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.WebApp.API.Delegates;
using GarleTro.OWCommandLine;
using System;

namespace GarleTro.WebApp.API.DelegateHandlers
{
    public class ScriptingObjectInformationDelegateHandler: IScriptingObjectInformationDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        private readonly Options _options;
        private readonly IIxneviaInstaller _installer;

        public ScriptingObjectInformationDelegateHandler(IIxneviaInstaller installer)
        {
            // Options is read once here; GetOptions returns this reference, while
            // GetUrlForNotificationLink reads the installer's Options on each call.
            _options = installer.Options;
            _installer = installer;
        }

        public Options GetOptions()
        {
            return _options;
        }

        public string GetInstallationTargetDirectory()
        {
            return _installer.DefaultInstallLocation;
        }

        public bool IsAlreadyInstalled()
        {
            return _installer.IsAlreadyInstalled;
        }

        public bool IsInsiderOSVersion()
        {
            // Order decides: the allow option wins and reports false even when simulation is on;
            // only then does simulation force true, and otherwise the real OS check runs.
            if (_options.AllowOSInsider)
            {
                return false;
            }
            if (_options.SimulateOSInsider)
            {
                return true;
            }
            return OSInfoHelper.IsWindows10Insider();
        }

        public string GetStateTimes()
        {
            try
            {
                string serialized = JsonConvert.SerializeObject(_installer.StateTimes);
                // Json.NET writes a null object as the literal null, which is turned back into a
                // real null here.
                if (0 == String.Compare(serialized, "null"))
                {
                    return null;
                }
                return serialized;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("failed to parse StateTimes", e);
                return null;
            }
        }

        public string GetContentRecommendation()
        {
            try
            {
                var contentRecommendation = _installer.ContentRecommendation;

                string serialized = JsonConvert.SerializeObject(contentRecommendation);
                if (0 == String.Compare(serialized, "null"))
                {
                    return null;
                }
                return serialized;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("failed to parse ContentRecommendation", e);
                return null;
            }
        }

        public bool VideoEncoderSupport()
        {
            return _installer.VideoEncoderSupport;
        }

        /// <summary>
        /// Reads experiments from the global parameters, not from Options.
        /// </summary>
        public string GetExperiements()
        {
            try
            {
                string serialized = JsonConvert.SerializeObject(_installer.GlobalParamters.Experiments);
                if (0 == String.Compare(serialized, "null"))
                {
                    return null;
                }
                return serialized;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("failed to parse Experiments", e);
                return null;
            }

        }

        /// <summary>
        /// Maps a link id to a URL from the options; the direct download URL is given only when
        /// IsZenleNex is set, and unknown ids give null.
        /// </summary>
        public string GetUrlForNotificationLink(string id)
        {
            switch (id)
            {
                case "direct_download_url":
                    if (!_installer.Options.IsZenleNex)
                    {
                        return null;
                    }
                    return _installer.Options.ZenleNexUrl;

                case "troubleshoot_url":
                    return _installer.Options.TroubleshootUrl;

                case "discord_url":
                    return _installer.Options.DiscordUrl;

                default:
                    return null;
            }
        }
    }
}
