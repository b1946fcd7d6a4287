/*
 * Serves the web page's control calls and the installer state machine's callbacks, and decides
 * whether the installer window may close. Page calls are forwarded to the state machine and its
 * Installer, with failures mostly logged and reported as false or null. State machine events are
 * pushed back into the page by invoking named script functions on the browser's UI thread. A
 * secondary handler built with a main controller shares that controller's state machine, whose
 * callbacks still go to the handler that created it. A flag set while launching changes how
 * OnQueryClosing answers.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using GarleTro.WebApp.API.Delegates;
using GarleTro.Enums;
using GarleTro.StateMachine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace GarleTro.WebApp.API.DelegateHandlers
{
    public class ScriptingObjectControlDelegateHandler : IScriptingObjectControlDelegate, IInstallerStateMachineDelegate, IWindowClosingController
    {
        private static ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Names of script functions called in the page, plus an event name passed to the state
        /// machine.
        /// </summary>
        private const string kJSCallbackError = "GARLETRO_EVENT_ERROR";
        private const string kJSCallbackStateChanged = "GARLETRO_EVENT_STATE_CHANGED";
        private const string kEventCmpClosed = "GARLETRO_EVENT_CMP_CLOSED";

        private InstallerStateMachine _stateMachine;
        private WebBrowser? _webBrowser;
        private InstallerWindowBase? _window;
        /// <summary>
        /// Set by the launch call so the close that follows it is allowed without asking the user.
        /// </summary>
        private bool _disableUserQueryOnClosing = false;

        public string SelectedLanguage
        {
            get
            {
                if (_stateMachine is null)
                    return String.Empty;
                return _stateMachine.SelectedLanguage;
            }

            // Ignored when there is no state machine; otherwise the language is stored before
            // HandlePropertyChanged runs, so that call sees the new value.
            set
            {
                if (_stateMachine is null)
                    return;
                _stateMachine.SelectedLanguage = value;
                _stateMachine.HandlePropertyChanged();
            }
        }

        public ScriptingObjectControlDelegateHandler(InstallerWindowBase window, WebBrowser webBrowser, IIxneviaInstaller installer, ScriptingObjectControlDelegateHandler mainController = null)
        {
            _webBrowser = webBrowser;

            // Sharing the main controller's state machine keeps one install flow across windows;
            // only a newly created state machine gets this handler as its delegate.
            if(mainController != null) 
            {
                _stateMachine = mainController._stateMachine;
            }
            else
            {
                _stateMachine = new InstallerStateMachine(this, installer);
            }
            _window = window;
        }

        /// <summary>
        /// Returns true only when the list actually changed. The id must equal the content
        /// recommendation's extension id, and adding an id already present or removing an absent
        /// one returns false.
        /// </summary>
        public bool SetInstallCriExtension(string extensionId, bool install)
        {
            if (_stateMachine is null)
                return false;
            var installList = _stateMachine.Installer.RecommendedAppsToInstall;
            if (extensionId != _stateMachine.Installer.ContentRecommendation?.ExtensionId)
                return false;
            if (install)
            {
                if (installList.Contains(extensionId))
                    return false;
                installList.Add(extensionId);
            }
            else
            {
                if (!installList.Contains(extensionId))
                    return false;
                installList.Remove(extensionId);
            }
            return true;
        }

        public string GetInstallCriExtensions()
        {
            if (_stateMachine is null)
                return String.Empty;
            return (_stateMachine.Installer.RecommendedAppsToInstall).Serialize();
        }

        public bool SetGlobalParameters(object parameters)
        {
            // Parsed first, so unparsable input returns false without touching the state machine.
            GlobalParameters? value = GlobalParametersJSParser.Parse(parameters);
            if (value is null)
                return false;
            if (_stateMachine is null)
                return false;
            _stateMachine.GlobalParameters = value;
            return true;
        }

        public bool Execute(object parameters)
        {
            if (parameters is null)
            {
                return _stateMachine.Execute(null);
            }

            // The current state picks the parser: the setup-installed state gets its own parameter
            // type, and every other state gets server connection error parameters. A null parse
            // result is passed on unchanged.
            if (_stateMachine.CurrentState.Equals(StateSetupInstalled.kStateName))
            {
                StateSetupInstalledParameters? setupInstalledParams = StateSetupInstalledParametersJSParser.Parse(parameters);
                return _stateMachine.Execute(setupInstalledParams);
            }
            else
            {
                ServerConnectionErrorParameters? serverErrorParameters = ServerConnectionErrorParametersJSParser.Parse(parameters);
                return _stateMachine.Execute(serverErrorParameters);
            }
        }

        public bool Reset()
        {
            return _stateMachine.Reset();
        }

        public String GetCurrentState()
        {
            return _stateMachine.CurrentState;
        }

        public bool LaunchIxnevia()
        {
            try
            {
                // Set before launching so a close triggered by the launch skips the user query;
                // cleared again on failure so a later close still asks.
                _disableUserQueryOnClosing = true;
                _stateMachine.Installer.Analytics.LaunchButtonClicked();
                _stateMachine.Installer.LaunchIxneviaAndCloseInstallerAsync(false);
                return true;
            }
            catch (Exception e)
            {
                _disableUserQueryOnClosing = false;
                _logger.LogErrorEx("failed to launch Ixnevia", e);
                return false;
            }
        }

        public bool UserConsentedToTerms()
        {
            try
            {
                // Records consent as the current UTC time in Unix timestamp form.
                _stateMachine.Installer.GlobalParamters.UserConsentTime = DateHelper.ConvertToUnixTimestamp(DateTime.UtcNow);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to set UserConsentTime", e);
                return false;
            }
        }

        public void SaveCmpString(string cmp)
        {
            try
            {
                _stateMachine.Installer.GlobalParamters.CmpString = cmp;
              }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to set CmpString", e);
            }
        }

        public string GetCmpString()
        {
            try
            {
               // Null is returned both when no value is stored and when reading it fails.
               return _stateMachine.Installer.GlobalParamters.CmpString;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to get CmpString", e);
                return null;
            }
        }

        /// <summary>
        /// Makes the URL parameters go out at most once per handler on success; when sending
        /// throws, the flag stays true and the next call tries again. Secondary handlers keep their
        /// own flag.
        /// </summary>
        private bool _shouldSendUrlParams = true;
        public void UserAcceptedPrivacyPolicy()
        {
            try
            {
                if (_shouldSendUrlParams)
                {
                    URLParams urlParams = _stateMachine.Installer.Options.TaggedData.UrlParams;
                    _stateMachine.Installer.Analytics.SendURLParams(urlParams);
                    _shouldSendUrlParams = false;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send utm params", e);
            }
        }

        public void AppDisplayFailed()
        {
            try
            {
                String currentState = _stateMachine.CurrentState;
                // The render error is reported with the current state before the modal error box
                // is shown, and the box blocks until the user closes it.
                _stateMachine.Installer.Analytics?.ErrorMessage(eInstallerErrorCode.WebappRenderError, currentState);

                installer_window.web_view.StartApplicationErrorMessageBox.Show(_window);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to display error message", e);
            }
        }

        public void PrepareDirectDownload(bool useTaggedExtension)
        {
            try
            {
                var installer = _stateMachine.Installer;
                // Marks either the tagged extension or every bundled app as failed, then
                // regenerates the first-run XML.
                if (useTaggedExtension)
                {
                    installer.AddFailedBundledApp(installer.Options.TaggedData.ExtensionId);
                }
                else
                {
                    if(installer.BundledAppsData != null)
                    {
                        foreach (var taggedExtension in installer.BundledAppsData)
                        {
                            installer.AddFailedBundledApp(taggedExtension.Key);
                        }
                    }
                }

                _stateMachine.Installer.ReGenerateFirstRunXmlAsync();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to prepare for direct download", e);
            }
        }

        public void OnEvent(string eventName, object[] args)
        {
            if (_webBrowser is null)
                return;

            try
            {
                // Invoke runs the call on the browser's UI thread and waits for it, so state
                // machine callbacks from other threads can reach the page.
                _webBrowser.Invoke(
                    new MethodInvoker(
                        () =>
                        {
                            // This inner catch handles script failures on the UI thread; the outer
                            // one handles failures of Invoke itself.
                            try
                            {
                                if (_webBrowser.Document == null)
                                    return;
                                _webBrowser.Document.InvokeScript(eventName, args);
                            }
                            catch (Exception e)
                            {
                                _logger.LogErrorEx($"Failed to call {eventName} in the page", e);
                            }
                        }
                    ));
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Failed to call {eventName} in the page", e);
            }
        }

        public void OnCurrentStateChanged(string name)
        {
            OnEvent(kJSCallbackStateChanged, new object[] { name });
        }

        public void OnError(eInstallerErrorCode errorCode, Dictionary<string, string>? extra = null)
        {
            String currentState = _stateMachine.CurrentState;

            // An unexpected-state error after a failed download only notifies the page and is not
            // sent to analytics.
            if (errorCode == eInstallerErrorCode.UnexpectedState && _stateMachine.Installer.FinishType == eInstallerFinishTypes.DownloadFailed)
            {
                OnEvent(kJSCallbackError, new object[] { (int)errorCode });
                return;
            }

            // Finish-type details are merged into the extra values so the analytics report carries
            // them.
            extra = extra.Merge(_stateMachine.Installer.FinishTypeInfo);
            _stateMachine.Installer.Analytics.ErrorMessage(errorCode, currentState, extra);
            OnEvent(kJSCallbackError, new object[] { (int)errorCode });
        }

        //The transition back to the background process after downloading the setup can sometimes cause the installer window
        //to lose focus, this is a workaround to make sure that focus remains in place after a short time elapsed
        public void OnThankYouPageOpened()
        {
            if (_window == null)
            {
                return;
            }

            // AutoReset false makes Elapsed fire once, on a thread-pool thread, which is why the
            // handler checks InvokeRequired.
            System.Timers.Timer timer = new System.Timers.Timer(500) { AutoReset = false };

            timer.Elapsed += (object s, ElapsedEventArgs e) =>
            {
                if (_window.InvokeRequired)
                {
                    _window.Invoke(new MethodInvoker(() =>
                        {
                            Utils.BringBackgroundProcessWindowToFront(Process.GetCurrentProcess().ProcessName);
                        }));
                }
                else
                {
                    Utils.BringBackgroundProcessWindowToFront(Process.GetCurrentProcess().ProcessName);
                }
            };

            timer.Start();
        }

        /// <summary>
        /// Returns whether closing may go ahead and sets queryUser to whether the page should be
        /// asked first. After a launch both are decided here; otherwise the state machine's
        /// AllowExit decides.
        /// </summary>
        public bool OnQueryClosing(out bool queryUser)
        {
            queryUser = true;
            bool result = true;

            if (_disableUserQueryOnClosing)
            {
                queryUser = false;
            }
            else
            {
                result = _stateMachine.AllowExit(out queryUser);
            }

            return result;
        }

        /// <summary>
        /// A modal window reports a close only when its title is CMP. The main window runs exit
        /// reporting and then blocks this thread for two seconds before closing continues.
        /// </summary>
        public void OnBeforeClosing()
        {
            if (_window.Modal)
            {
                if (_window.Text == "CMP")
                {
                    _stateMachine.NotifyEvent(kEventCmpClosed);
                }
            }
            else
            {
                _stateMachine.ExitReporting();
                Thread.Sleep(2000);
            }
        }
    }
}
