/*
 * Turns analytics calls from the page into calls on the installer analytics object, and most
 * arguments pass straight through. The constructor fills the analytics common parameters once,
 * from the tagged options of the information delegate. Install clicks and consent events arrive as
 * script objects. Their properties are read by name through GlobalParametersJSParser and turned
 * into string dictionaries before being sent.
 */
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.Enums;
using GarleTro.StateMachine;
using GarleTro.WebApp.API.Delegates;

namespace GarleTro.WebApp.API.DelegateHandlers
{
    public class ScriptingObjectAnalyticsDelegateHandler : IScriptingObjectAnalyticsDelegate
    {
        private IxneviaInstallerAnalytics _analytics;
        private IScriptingObjectInformationDelegate _information;

        private static ILogger _logger = LogHelper.GetLogger();

        public ScriptingObjectAnalyticsDelegateHandler(IxneviaInstallerAnalytics analytics, IScriptingObjectInformationDelegate information)
        {
            _analytics = analytics;
            _information = information;

            // This runs once, at construction, so the common params hold the tagged values copied
            // at that moment.
            SetCommonParams();
        }

        public void SettingsClicked()
        {
            _analytics.SettingsClicked();
        }

        public void NextClicked(string extraInfo)
        {
            _analytics.NextClicked(extraInfo);
        }

        public void LanguageChanged(string langCode)
        {
            _analytics.LanguageChanged(langCode);
        }

        public void UserDeclinedNet45()
        {
           _analytics.Net45UserDeclined();
        }

        public void ErrorHelpClicked(string helpType)
        {
            _analytics.ErrorHelpClicked(helpType);
        }

        public void ExitClicked(string windowName)
        {
            _analytics.ExitClicked(windowName);
        }

        public void ExitApproved(string windowName)
        {
            _analytics.ExitApproved(windowName);
        }

        public void InstallClicked(object parameters)
        {
            // GetParam returns defaults for missing properties instead of failing, so the null
            // branch below is reached only if Parse itself fails.
            GlobalParameters param = GlobalParametersJSParser.Parse(parameters);

            if (param == null)
            {
                _analytics.InstallClicked(null);
                return;
            }

            // Booleans are sent as "1" or "0". For example, createIxneviaDesktopIcon true and
            // createAppDesktopIcon false give "1" and "0" under those keys. Language may be null
            // when the script object lacks it.
            var dictionaryParams = new Dictionary<string, string>
            {
                { GlobalParametersJSParser.kParamCreateDesktopIcon, param.CreateIxneviaDesktopIcon ? "1" : "0" },
                { GlobalParametersJSParser.kParamCreateAppDesktopIcon, param.CreateAppDesktopIcon ? "1" : "0" },
                { GlobalParametersJSParser.kParamCleanPrev, param.CleanPreviouslyInstalledDataAndSettings ? "1" : "0" },
                { GlobalParametersJSParser.kLanguage, param.Language}
            };

            _analytics.InstallClicked(dictionaryParams);
        }

        public void UserOn32BitOSArchitecture()
        {
            // This has no analytics method of its own; it is reported as an error-message event
            // carrying this error code and no further details.
            _analytics.ErrorMessage(eInstallerErrorCode.UserOn32BitOSArchitecture, null, null);
        }

        public void OSInsiderUnsupported()
        {
            _analytics.OSInsiderUnsupported();
        }

        public void ManageCmpClicked()
        {
            _analytics.ManageCmpClicked();
        }

        public void ManageCmpViewed()
        {
            _analytics.ManageCmpViewed();
        }

        public void CmpDefaultChanged()
        {
            _analytics.CmpDefaultChanged();
        }

        public void CmpPurposesManagement(object parameters)
        {
            // Exceptions from building or sending the fields are logged and swallowed, so the
            // script gets no error and the event is simply not sent.
            try
            {
                // page_source marks the installer as the origin; the accept-install event below is
                // sent without it.
                var fields = new Dictionary<string, string>
                {
                    { "page_source", "Installer" }
                };

                AddCmpAnalyticFields(fields, parameters);

                _analytics.CmpPurposesManagement(fields);
            }
            catch (System.Exception e)
            {
                _logger.LogErrorEx("CmpPurposesManagement: Failed to parse parameters", e);
            }
        }

        public void CmpAcceptInstallClick(object parameters)
        {
            try
            {
                var fields = new Dictionary<string, string>();
                AddCmpAnalyticFields(fields, parameters);

                _analytics.CmpAcceptInstallClick(fields);
            }
            catch (System.Exception e)
            {
                _logger.LogErrorEx("CmpAcceptInstallClick: Failed to parse parameters", e);
            }
        }


        public void ContentRecommendation(int option, string action, string extensionId)
        {
            _analytics.ContentRecommendation(option, action, extensionId);
        }

        public void ContentRecommendationImpression(string CRIextensionId, string installedExtensionId, int gameId)
        {
            _analytics.ContentRecommendationImpression(CRIextensionId, installedExtensionId, gameId);
        }

        private void AddCmpAnalyticFields(Dictionary<string, string> fields, object parameters)
        {
            // Missing properties become defaults: the two strings become null, and
            // vendor_list_version becomes 0, which is sent as "0". A null dictionary skips every
            // Add.
            fields?.Add("consent_type", GlobalParametersJSParser.GetParam<string>("consent_type", parameters));

            fields?.Add("legitimate_interest_type", GlobalParametersJSParser.GetParam<string>("legitimate_interest_type", parameters));

            fields?.Add("vendor_list_version", GlobalParametersJSParser.GetParam<int>("vendor_list_version", parameters).ToString());
        }

        private void SetCommonParams()
        {
            var param = new AnalyticsCommonParams();
            var options = _information.GetOptions();

            // If the options or their TaggedData are null, the access throws. The error is logged,
            // and the two selected-app fields keep their default values.
            try
            {
                param.SelectedApp = options.TaggedData.ExtensionId;
                // A missing channel is sent as an empty string rather than null.
                param.SelectedAppChannel = options.TaggedData.AppChannel ?? string.Empty;
                
            }
            catch (System.Exception e)
            {
                _logger.LogErrorEx("", e);
            }

            // The params are assigned even after a failure, so the analytics object always
            // receives a params object.
            _analytics.CommonParams = param;
        }
    }
}
