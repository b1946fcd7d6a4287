/*
 * Exposes installer control to page script through COM. It covers the current state, language
 * selection, global parameters, execution, reset, launch, consent, storage of the consent string
 * and preparation of a direct download. Every member forwards to the control delegate and returns
 * its result untouched, so behaviour and validation live in the delegate.
 */
using System.Runtime.InteropServices;
using GarleTro.WebApp.API.Delegates;

namespace GarleTro.WebApp.API
{
    [ComVisibleAttribute(true)]
    public class ScriptingObjectControl
    {
        private IScriptingObjectControlDelegate _delegate;

        public ScriptingObjectControl(IScriptingObjectControlDelegate i_Delegate)
        {
            _delegate = i_Delegate;
        }

        /// <summary>
        /// The state is read on each access rather than cached, so script always sees the
        /// delegate's current answer.
        /// </summary>
        public string CurrentState
        {
            get
            {
                return _delegate.GetCurrentState();
            }
        }

        /// <summary>
        /// This property can be set: values assigned from script go straight to the delegate.
        /// </summary>
        public string SelectedLanguage
        {
            get
            {
                return _delegate.SelectedLanguage;
            }
            set
            {
                _delegate.SelectedLanguage = value;
            }
        }

        public string GetInstallCriExtensions()
        {
            return _delegate.GetInstallCriExtensions();
        }

        public bool SetInstallCriExtension(string extensionId, bool install)
        {
            return _delegate.SetInstallCriExtension(extensionId, install);
        }

        /// <summary>
        /// The parameters object is passed unparsed, and the delegate decides how to read it.
        /// </summary>
        public bool SetGlobalParameters(object parameters)
        {
            return _delegate.SetGlobalParameters(parameters);
        }

        /// <summary>
        /// The null default lets script call Execute() with no arguments.
        /// </summary>
        public bool Execute(object parameters = null)
        {
            return _delegate.Execute(parameters);
        }

        public bool Reset()
        {
            return _delegate.Reset();
        }

        public bool LaunchIxnevia()
        {
            return _delegate.LaunchIxnevia();
        }

        public bool UserConsentedToTerms()
        {
            return _delegate.UserConsentedToTerms();
        }

        public void SaveCmpString(string cmp)
        {
            _delegate.SaveCmpString(cmp);
        }

        public string GetCmpString()
        {
            return _delegate.GetCmpString();
        }

        public void UserAcceptedPrivacyPolicy()
        {
            _delegate.UserAcceptedPrivacyPolicy();
        }

        public void AppDisplayFailed()
        {
            _delegate.AppDisplayFailed();
        }

        public void PrepareDirectDownload(bool prepareBundledApps)
        {
            _delegate.PrepareDirectDownload(prepareBundledApps);
        }
    }
}
