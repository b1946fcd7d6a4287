/*
 * Gives page script read-only facts about this install. These come from the options and tagged
 * data of the information delegate, plus the target directory, whether a copy is already
 * installed, the OS architecture and several delegate queries. The options are fetched once, at
 * construction, and a missing TaggedData is replaced with an empty one. The target directory,
 * installed flag and architecture are also captured once, while the other delegate-backed
 * properties ask the delegate again on every read.
 */
using GarleTro.OWCommandLine;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml.Serialization;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using GarleTro.Enums;
using GarleTro.NormeTra;
using GarleTro.Tagging;
using GarleTro.WebApp.API.Delegates;

namespace GarleTro.WebApp.API
{
    [ComVisibleAttribute(true)]
    public class ScriptingObjectInformation
    {
        /// <summary>
        /// PartnerId returns this when the tagged data carries no partner id.
        /// </summary>
        const int kDefaultPartnerId = 0;

        private Options _options;
        private IScriptingObjectInformationDelegate _delegate;


        public ScriptingObjectInformation(IScriptingObjectInformationDelegate i_Delegate)
        {
            _delegate = i_Delegate;
            _options = _delegate.GetOptions();
            // Without this replacement, every getter that reads _options.TaggedData would throw
            // when no tagged data was supplied.
            if (_options.TaggedData == null)
            {
                _options.TaggedData = new GarleTro.Tagging.TaggingData();
            }

            this.InstallationTargetDirectory = _delegate.GetInstallationTargetDirectory();
            this.AlreadyInstalled = _delegate.IsAlreadyInstalled();

            // If architecture detection throws, -1 is reported to script instead.
            try
            {
                this.OSArchitecture = OSInfoHelper.getOSArchitecture();
            }
            catch (Exception)
            {
                this.OSArchitecture = -1;
            }
        }

        public string InstallationTargetDirectory { get; private set; }

        public bool AlreadyInstalled { get; private set; }

        public bool IsOSInsiderVersion
        {
            get
            {
                return _delegate.IsInsiderOSVersion();
            }
        }

        /// <summary>
        /// The value is passed through as the options string, not converted to bool.
        /// </summary>
        public string ShouldUseCustomProgress
        {
            get
            {
                return _options.UseCustomProgress;
            }
        }

        public int PartnerId
        {
            get
            {
                if (_options.TaggedData.PartnerId.HasValue)
                {
                    return _options.TaggedData.PartnerId.Value;
                }
                return kDefaultPartnerId;
            }
        }

        public string Channel
        {
            get
            {
                return _options.TaggedData.Channel;
            }
        }

        public string Language
        {
            get
            {
                // When no language is tagged, this falls back to the current culture's two-letter
                // code, for example "en" under English (United States). If reading the culture
                // throws, the empty or null tagged value is returned instead.
                try
                {
                    if (String.IsNullOrEmpty(_options.TaggedData.Language))
                    {
                        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    }
                }
                catch
                {
                }
                return _options.TaggedData.Language;
            }
        }

        public bool HasCustomPromoPages
        {
            get
            {
                return _options.HasCustomPromoPages;
            }
        }

        public int PartnerCustomizationLevel
        {
            get
            {
                return _options.PartnerCustomizationLevel;
            }
        }

        public bool NoAds
        {
            get
            {
                return _options.TaggedData.NoAds;
            }
        }

        public bool SelectedApp
        {
            get
            {
                return _options.TaggedData.SelectedApp;
            }
        }

        public string ExtensionId
        {
            get
            {
                return _options.TaggedData.ExtensionId;
            }
        }

        public string AppName
        {
            get
            {
                return _options.TaggedData.AppName;
            }
        }

        public string ProductName
        {
            get
            {
                // Anything that is not ZenleNex shows the fixed product name; otherwise the tagged
                // app name is used.
                if (!this.IsZenleNex)
                {
                    return "Ixnevia";
                }

                return _options.TaggedData.AppName;
            }
        }

        public int OSArchitecture { get; private set; }

        /// <summary>
        /// Not cached: each read asks the delegate again.
        /// </summary>
        public string StateTimes
        {
            get
            {
                return _delegate.GetStateTimes();
            }
        }

        public string ContentRecommendation
        {
            get
            {
                return _delegate.GetContentRecommendation();
            }
        }

        public bool VideoEncoderSupport
        {
            get
            {
                return _delegate.VideoEncoderSupport();
            }
        }

        public string Experiements
        {
            get
            {
                return this._delegate.GetExperiements();
            }
        }

        public bool IsZenleNex
        {
            get
            {
                return _options.IsZenleNex;
            }
        }

        /// <summary>
        /// The disable flags in the options are inverted into enabled flags and serialized with
        /// JsonUtils. For example, DisableDesktopShortcut true gives desktopShortcut false.
        /// </summary>
        public object UIElementOptions
        {
            get
            {
                var elements = new
                {
                    desktopShortcut = !_options.DisableDesktopShortcut,
                    appShortcut = !_options.DisableAppShortcut,
                    changeLocation = !_options.DisableChangeLocation
                };

                return JsonUtils.Serialize(elements);
            }
        }

        public string GetUrlForNotificationLink(string id)
        {
            // Any exception from the delegate is swallowed, so script receives null instead of an
            // error.
            try
            {
                return this._delegate.GetUrlForNotificationLink(id);
            }
            catch
            {
                return null;
            }
        }
    }
}
