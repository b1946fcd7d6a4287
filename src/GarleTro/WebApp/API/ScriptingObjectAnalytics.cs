/*
 * Analytics surface for page script. The class is COM-visible so the hosted page can call it, and
 * every method forwards its arguments unchanged to the delegate given at construction. No method
 * here inspects or changes its arguments; reading properties from the object parameters happens in
 * the delegate.
 */
using System.Runtime.InteropServices;
using GarleTro.WebApp.API.Delegates;

namespace GarleTro.WebApp.API
{
    /// <summary>
    /// COM visibility is what lets the hosted page call these public methods by name.
    /// </summary>
    [ComVisibleAttribute(true)]
    public class ScriptingObjectAnalytics
    {
        private IScriptingObjectAnalyticsDelegate _delegate;

        /// <summary>
        /// Every method calls through this delegate, so it must be non-null.
        /// </summary>
        public ScriptingObjectAnalytics(IScriptingObjectAnalyticsDelegate i_Delegate)
        {
            _delegate = i_Delegate;
        }

        public void SettingsClicked()
        {
            _delegate.SettingsClicked();
        }

        /// <summary>
        /// extraInfo is optional for script callers and arrives as null when omitted.
        /// </summary>
        public void NextClicked(string extraInfo = null)
        {
            _delegate.NextClicked(extraInfo);
        }

        public void LanguageChanged(string langCode)
        {
            _delegate.LanguageChanged(langCode);
        }

        public void UserDeclinedNet45()
        {
            _delegate.UserDeclinedNet45();
        }

        public void ExitClicked(string windowName)
        {
            _delegate.ExitClicked(windowName);
        }

        public void ExitApproved(string windowName)
        {
            _delegate.ExitApproved(windowName);
        }

        /// <summary>
        /// The script object is passed as it is; the handler reads its properties later.
        /// </summary>
        public void InstallClicked(object parameters)
        {
            _delegate.InstallClicked(parameters);
        }

        public void ErrorHelpClicked(string helpType)
        {
            _delegate.ErrorHelpClicked(helpType);
        }

        public void UserOn32BitOSArchitecture()
        {
            _delegate.UserOn32BitOSArchitecture();
        }

        public void OSInsiderUnsupported()
        {
            _delegate.OSInsiderUnsupported();
        }

        public void ManageCmpClicked()
        {
            _delegate.ManageCmpClicked();
        }

        public void ManageCmpViewed()
        {
            _delegate.ManageCmpViewed();
        }

        public void CmpDefaultChanged()
        {
            _delegate.CmpDefaultChanged();
        }

        /// <summary>
        /// The consent parameters are also passed unparsed, and the delegate extracts the consent
        /// fields.
        /// </summary>
        public void CmpAcceptInstallClick(object parameters)
        {
            _delegate.CmpAcceptInstallClick(parameters);
        }

        public void CmpPurposesManagement(object parameters)
        {
            _delegate.CmpPurposesManagement(parameters);
        }

        public void ContentRecommendation(int option, string action, string extensionId)
        {
            _delegate.ContentRecommendation(option, action, extensionId);
        }

        public void ContentRecommendationImpression(string CRIextensionId, string installedExtensionId, int gameId)
        {
            _delegate.ContentRecommendationImpression(CRIextensionId, installedExtensionId, gameId);
        }
    }
}
