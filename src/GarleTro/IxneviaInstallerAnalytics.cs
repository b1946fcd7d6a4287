/*
 * Turns installer events into analytics calls: each public method builds a label or a string
 * dictionary and forwards it to the GoogleAnalyticsHelper given at construction. Some events go to
 * the Google Analytics path, some to the Ixnevia API auditing path and some to both, and a few
 * also insert tracking stats through the Ixnevia API, skipped when the helper reports Offline.
 * CommonParams carries the selected app and channel, which AddCommonParams appends as sel_app and
 * sel_app_channel; its setter swaps null for a fresh instance. ExitClicked keeps a static
 * per-window set, shared by all instances, so each window name reports only its first exit click.
 */
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.GAuditing;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using GarleTro.Enums;
using eIxneviaAnalytics = IxneVia.Client.CommonUtils.IxneviaAPI.Enums.eIxneviaAnalytics;

namespace GarleTro
{
    /// <summary>
    /// collecting statistic and analytics about the installer - used by Support.
    /// This class centralizes all analytics calls of the installer.
    /// </summary>
    public class IxneviaInstallerAnalytics
    {
        /// <summary>
        /// Passed with the Installer category in InstallerExit, with the ExitReason string after
        /// it.
        /// </summary>
        private const string kInstallerExitCategory = "Installer Exit";
        /// <summary>
        /// Used only by InstallerExitCode, under the Support category.
        /// </summary>
        private const string kInstallerExitCode = "Installer Exit Code";

        #region constructor

        public IxneviaInstallerAnalytics(GoogleAnalyticsHelper analyticsRouter)
        {
            _analyticsRouter = analyticsRouter;
            // Goes through the setter and replaces the instance made by the field initializer.
            CommonParams = new AnalyticsCommonParams();
        }

        #endregion constructor

        public AnalyticsCommonParams CommonParams
        {
            get { return _commonParams; }
            set
            {
                // Null is replaced by a fresh instance, so AddCommonParams and
                // OSInsiderUnsupported can dereference CommonParams without checks.
                if (value == null)
                    _commonParams = new AnalyticsCommonParams();
                else
                    _commonParams = value;
            }
        }

        #region functional events

        public void LaunchButtonClicked()
        {
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Funnel2, kLaunchButtonClicked, true);
            _analyticsRouter.IxneviaAPIAuditingFunnelEvent(kLaunchButtonClicked);
        }        

        public void InstallerLaunched(bool silent, string dotNetVersion, Dictionary<string, string> extra = null)
        {
            // The silent flag changes only the Google Analytics label; the API funnel event below
            // always uses kInstallerLaunched, so silent=true sends the silent label down one path
            // and the normal label down the other.
            string eventLabel = kInstallerLaunched;
            if (silent)
                eventLabel = kSilentInstallerLaunched;

            _analyticsRouter.GAnalyticsAuditingEvent(
                eEventCategories.Funnel2,
                eventLabel,
                dotNetVersion,
                true);

            // extra is forwarded as given and may be null.
            _analyticsRouter.IxneviaAPIAuditingFunnelEvent(kInstallerLaunched, extra);
        }

        public void WebBrowserInit(string version)
        {
            // InitializeWindow calls this before it rejects versions below 11, so unsupported
            // browser versions are reported as well.
            var queryParams = new Dictionary<string, string>
            {
                {"ver", version}
            };
            _analyticsRouter.IxneviaAPIUniqueAuditingEvent(eIxneviaAnalytics.installer_webbrowser_init, queryParams);
        }

        public void SettingsClicked()
        {
            _analyticsRouter.IxneviaAPIUniqueAuditingEvent(eIxneviaAnalytics.installer_settings_click);
        }

        public void LanguageChanged(string langCode)
        {
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_language_change,
                new Dictionary<string, string> { { "lang", langCode } });
        }

        public void OSInsiderUnsupported()
        {
            // Uses SelectedApp as is, without the kAppstoreUid fallback that AddCommonParams
            // applies, and adds no sel_app_channel.
            _analyticsRouter.IxneviaAPIUniqueAuditingEvent(eIxneviaAnalytics.installer_windows_insider_failure,
                new Dictionary<string, string> { { "ext", _commonParams.SelectedApp } });
        }

        public void NextClicked(string extraInfo)
        {
            // Null or empty extraInfo sends the event with no parameters; "step2" sends {info:
            // step2}.
            Dictionary<string, string> extra = null;
            if (!string.IsNullOrEmpty(extraInfo))
                extra = new Dictionary<string, string> { { "info", extraInfo } };
            _analyticsRouter.IxneviaAPIUniqueAuditingEvent(eIxneviaAnalytics.installer_next_click, extra);
        }

        public void ErrorHelpClicked(string helpType)
        {
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_error_contact,
                new Dictionary<string, string> { { "click", helpType } });
        }

        public void InstallerExit(ExitReason exitReason)
        {
            // The cast relies on a conversion defined on ExitReason to produce the value string.
            _analyticsRouter.GAnalyticsAuditingEvent(
                eEventCategories.Installer,
                kInstallerExitCategory,
                (string)exitReason,
                true);
        }

        //track how many times per window close was clicked
        static private Dictionary<string, bool> _uniqueExitClickedWindowNames = new Dictionary<string, bool>();

        /// <summary>
        /// Without a window name, every click is sent as the unique event with no parameters. With
        /// a name, only the first click per name is sent, because the static dictionary outlives
        /// the instance. For example, ExitClicked("main") called twice sends once, with window,
        /// sel_app and sel_app_channel.
        /// </summary>
        public void ExitClicked(string windowName = null)
        {
            //non-window based tracking of exit clicks
            if (string.IsNullOrEmpty(windowName))
            {
                _analyticsRouter.IxneviaAPIUniqueAuditingEvent(eIxneviaAnalytics.installer_exit_click);
                return;
            }

            //event already sent for this window close - skip
            if (_uniqueExitClickedWindowNames.ContainsKey(windowName))
                return;

            //first click on this window close - mark window as clicked
            _uniqueExitClickedWindowNames.Add(windowName, true);

            var queryParams = new Dictionary<string, string>
            {
                {"window", windowName},
            };
            AddCommonParams(queryParams);
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_exit_click,
                queryParams);
        }

        public void ExitApproved(string windowName)
        {
            // No deduplication here: each approval with a non-empty name is reported, and a null
            // or empty name sends nothing.
            if (string.IsNullOrEmpty(windowName))
                return;

            var queryParams = new Dictionary<string, string>
            {
                {"window", windowName},
            };
            AddCommonParams(queryParams);
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_exit_approved, queryParams);
        }

        public void InstalledSuccessfully()
        {
            // Both audits are sent even when offline; only the tracking stats insert below depends
            // on Offline.
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Funnel2, kInstalledSuccessfully, true);
            _analyticsRouter.IxneviaAPIAuditingFunnelEvent(kInstalledSuccessfully);

            if (_analyticsRouter.Offline)
                return;

            // Positional arguments match the named ones in BundledAppsDownloadFailed: null key,
            // value and payload, zero duration and version, null kit, and
            // handleNoInternetAndAPIDown true.
            global::IxneVia.Client.API.IxneviaAPI.Tracking.InsertStats(_analyticsRouter.IxneviaAPI, null, null, 0, null,
                eIxneviaTracking.IxneviaInstalledSuccessfully, 0, null, true);
        }

        public void InstallClicked(Dictionary<string, string> extraInfo = null)
        {
            // extraInfo is forwarded unchanged, null included.
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_install_click, extraInfo);
        }

        /// <summary>
        /// Each CMP method below sends one Ixnevia API audit; the first three pass no parameters
        /// and the last two forward the caller's dictionary as is.
        /// </summary>
        public void ManageCmpClicked()
        {
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.cmp_click_manage, null);
        }

        public void ManageCmpViewed()
        {
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.cmp_view_manage, null);
        }

        public void CmpDefaultChanged()
        {
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.cmp_turn_off, null);
        }

        public void CmpAcceptInstallClick(Dictionary<string, string> parameters)
        {
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.cmp_accept_install_click, parameters);
        }

        public void CmpPurposesManagement(Dictionary<string, string> parameters)
        {
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.cmp_purposes_management, parameters);
        }

        #endregion

        #region support event

        public void ErrorMessage(eInstallerErrorCode errorCode, string curState = null, Dictionary<string, string> ext = null)
        {
            // Copies ext, so the caller's dictionary is left unchanged. If ext already holds
            // "state", "sel_app" or "sel_app_channel", Dictionary.Add throws ArgumentException. A
            // null curState is stored as a null value.
            var queryParams = new Dictionary<string, string>(ext ?? new Dictionary<string, string>())
            {
                {"state", curState}
            }; //don't send the error description to the analytics servers
            AddCommonParams(queryParams);

            // The error code goes as its int value; for example, ext {a:1} with curState "dl"
            // sends {a:1, state:dl, sel_app, sel_app_channel}.
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_error_message, (int)errorCode, queryParams);
        }

        public void InstallerFinished(eInstallerFinishTypes FinishType, Dictionary<string, string> FinishTypeInfo)
        {
            // The finish audit is always sent; the two checks below add at most one unique cancel
            // event, since FinishType can match only one of them.
            _analyticsRouter.IxneviaAPIAuditFinishInstaller(FinishType, FinishTypeInfo);

            if (FinishType == eInstallerFinishTypes.CancelBeforDownload)
                _analyticsRouter.IxneviaAPIUniqueAuditingEvent(eIxneviaAnalytics.installer_cancel_before_download);

            if (FinishType == eInstallerFinishTypes.CancelAfterStartDownload)
                _analyticsRouter.IxneviaAPIUniqueAuditingEvent(eIxneviaAnalytics.installer_cancel_during_download);
        }

        /// <summary>
        /// Everytime we install our setup. The assumption is that we will install setup once
        /// </summary>
        public void InstallingSetup()
        {
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Funnel2, kInstallingSetup, true);
        }

        public void DownloadingSetup(string setupUrl)
        {
            // The setup URL travels with the Funnel2 label; DownloadingGameList does the same with
            // the game list URL.
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Funnel2, kDownloadingSetup, setupUrl, true);
        }

        public void DownloadingGameList(string gameListGzipUrl)
        {
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Funnel2, kDownloadingGameList, gameListGzipUrl, true);
        }

        public void DownloadingBundledApps()
        {
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Funnel2, kDownloadingBundledApps, true);
        }        

        /// <summary>
        /// Uses the Support category, unlike the Funnel2 and Installer events elsewhere.
        /// </summary>
        public void InstallerExitCode(string info)
        {
            _analyticsRouter.GAnalyticsAuditingEvent(
                eEventCategories.Support,
                kInstallerExitCode,
                info,
                true);
        }

        public void BundledAppsDownloadFailed(string uid = null)
        {
            //if we're offline - we can't send these events
            if (_analyticsRouter.Offline)
                return;
            //insert a 'PreBundledAppDownloadFailed' tracking event
            global::IxneVia.Client.API.IxneviaAPI.Tracking.InsertStats(_analyticsRouter.IxneviaAPI, key: null, value: null, duration: 0,
                oPayLoad: null, optrackingType: eIxneviaTracking.PreBundledAppDownloadFailed, versionNumber: 0,
                kit: null, handleNoInternetAndAPIDown: true);

            // Offline has already returned above, so at this point both the stats insert and this
            // audit are sent; a null or empty uid sends the audit with no parameters.
            Dictionary<string, string> extraParams = null;
            if (!string.IsNullOrEmpty(uid))
            {
                extraParams = new Dictionary<string, string>()
                {
                    {"uid", (uid).GetNonNull()}
                };
            }
             _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.PreBundledAppDownloadFailed, extraParams);
        }

        /// <summary>
        /// When offline nothing is sent; otherwise a tracking stat and a Google Analytics event
        /// whose label is the enum member's name from ToString.
        /// </summary>
        public void GameListDownloadFailed()
        {
            //if we're offline - we can't send these events
            if (_analyticsRouter.Offline)
                return;
            //insert a 'GameListDownloadFailed' tracking event
            global::IxneVia.Client.API.IxneviaAPI.Tracking.InsertStats(_analyticsRouter.IxneviaAPI, key: null, value: null, duration: 0,
                oPayLoad: null, optrackingType: eIxneviaTracking.GameListDownloadFailed,
                versionNumber: 0, kit: null, handleNoInternetAndAPIDown: true);
            //Send a google analytics event
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Installer, eIxneviaAnalytics.GameListDownloadFailed.ToString(), true);
        }

        /// <summary>
        /// Both bandwidth methods pass straight through to the helper, which builds the event.
        /// </summary>
        public void SendSetupDownloadBandwidth(string setupUrl, int totalBytes)
        {
            _analyticsRouter.SendSetupDownloadBandwidthGAnalyticsEvent(setupUrl, totalBytes);
        }

        public void SendSetupDownloadAverage(string setupUrl, double averageDownloadRate)
        {
            _analyticsRouter.SendSetupDownloadAverageGAnalyticsEvent(setupUrl, averageDownloadRate);
        }

        public void UsingPreviouslyDownloadedSetup(string setupSavedLocation)
        {
            _analyticsRouter.GAnalyticsAuditingEvent(eEventCategories.Funnel2, kUsingPrevSetup, setupSavedLocation, true);
        }

        public void SendURLParams(URLParams urlParams)
        {
            // A null URLParams, or one whose IsEmpty returns true with treatEmptyDictionaryAsEmpty
            // false, sends nothing.
            if (urlParams == null || urlParams.IsEmpty(treatEmptyDictionaryAsEmpty: false))
                return;

            // All six values go through GetNonNull before the selected-app keys are appended.
            var extraParams = new Dictionary<string, string>
            {
                {"source", urlParams.Source.GetNonNull()},
                {"medium", urlParams.Medium.GetNonNull()},
                {"campaign", urlParams.Campaign.GetNonNull()},
                {"term", urlParams.Term.GetNonNull()},
                {"content", urlParams.Content.GetNonNull()},
                {"referrer", urlParams.Referrer.GetNonNull()}
            };
            AddCommonParams(extraParams);

            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_url_param, extraParams);
        }

        public void ContentRecommendation(int option, string action, string extensionId)
        {
            var extraParams = new Dictionary<string, string>
            {
                {"action", action.GetNonNull()},
            };
            AddCommonParams(extraParams);
            // Added after AddCommonParams, so the keys are ordered action, sel_app,
            // sel_app_channel, cri_app; option is sent separately as the int argument.
            extraParams.Add("cri_app", extensionId.GetNonNull());
            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_cri, option, extraParams);
        }

        public void ContentRecommendationImpression(string CRIextensionId, string installedExtensionId, int gameId)
        {
            // Any positive gameId counts as game-triggered: 42 gives game_trigger "True" and
            // game_id "42", while 0 gives "False" and "0".
            var isTriggeredByGame = gameId > 0;
            var extraParams = new Dictionary<string, string>
            {
                {"host_app", installedExtensionId.GetNonNull()},
                {"rec_app", CRIextensionId.GetNonNull()},
                {"game_trigger", ((isTriggeredByGame)).ToString().GetNonNull() },
                {"game_id", gameId.ToString().GetNonNull() }
            };
            AddCommonParams(extraParams);

            _analyticsRouter.IxneviaAPIAuditingEvent(eIxneviaAnalytics.installer_cri_impression, extraParams);
        }

        public void DotNetMissing(bool silent)
        {
            // The four .NET methods each return early when offline and tag their event with
            // kRequiredDotNetVersion.
            if (_analyticsRouter.Offline)
                return;
            // silent only picks between the two event ids; the parameters are the same.
            _analyticsRouter.IxneviaAPIAuditingEvent(
                silent ? eIxneviaAnalytics.installer_missing_dotnet_silent : eIxneviaAnalytics.installer_missing_dotnet_nonsilent,
                new Dictionary<string, string> { { "DotNetVersion", kRequiredDotNetVersion } });
        }

        public void Net45UserDeclined()
        {
            if (_analyticsRouter.Offline)
                return;
            _analyticsRouter.IxneviaAPIAuditingEvent(
                eIxneviaAnalytics.installer_user_declined_donet,
                new Dictionary<string, string> { { "DotNetVersion", kRequiredDotNetVersion } });
        }

        public void DotNetInstallFailed(string reason)
        {
            if (_analyticsRouter.Offline)
                return;
            // reason is stored as given, null included.
            _analyticsRouter.IxneviaAPIAuditingEvent(
                eIxneviaAnalytics.installer_dotnet_install_failed,
                new Dictionary<string, string>
                {
                    {"Reason", reason},
                    {"DotNetVersion", kRequiredDotNetVersion }
                });
        }

        public void Net45InstalledSuccessfully(bool restartNeeded)
        {
            if (_analyticsRouter.Offline)
                return;

            // Lowercase strings, unlike the bool.ToString "True"/"False" used by
            // ContentRecommendationImpression.
            var stringRestartNeeded = restartNeeded ? "true" : "false";
            _analyticsRouter.IxneviaAPIAuditingEvent(
                eIxneviaAnalytics.installer_dotnet_installed_successfully,
                new Dictionary<string, string>
                {
                    {"RestartNeeded", stringRestartNeeded},
                    {"DotNetVersion", kRequiredDotNetVersion}
                });            
        }

        #endregion support event

        #region private methods

        /// <summary>
        /// Appends the selected-app context to the caller's dictionary in place; Add throws
        /// ArgumentException if either key is already present.
        /// </summary>
        private void AddCommonParams(Dictionary<string, string> extraParam)
        {
            // A null SelectedApp falls back to kAppstoreUid, so sel_app is always filled.
            string selectedApp = CommonParams.SelectedApp ?? kAppstoreUid;
            extraParam.Add("sel_app", selectedApp.GetNonNull());
            string selectedAppChannel = CommonParams.SelectedAppChannel;
            // After the fallback, selectedApp is never null, so sel_app_channel is added on every
            // call, passed through GetNonNull.
            if (selectedApp != null)
                extraParam.Add("sel_app_channel", selectedAppChannel.GetNonNull());
        }
        #endregion private methods

        #region constants
        /// <summary>
        /// Google Analytics funnel labels; kLaunchButtonClicked, kInstallerLaunched and
        /// kInstalledSuccessfully are also reused as Ixnevia API funnel names.
        /// </summary>
        private const string kLaunchButtonClicked = "Installer Launch Clicked";
        private const string kInstallerLaunched = "Installer Launched";
        private const string kSilentInstallerLaunched = "Slient Installer Launched";
        private const string kInstalledSuccessfully = "Installed Successfully";

        private const string kInstallingSetup = "Installing Setup";
        private const string kDownloadingSetup = "Downloading Setup";
        private const string kDownloadingGameList = "Downloading GameList";
        private const string kDownloadingBundledApps = "Downloading Bundled Apps";

        private const string kUsingPrevSetup = "Using previously downloaded Setup";

        /// <summary>
        /// Default sel_app value used by AddCommonParams when no app is selected.
        /// </summary>
        private const string kAppstoreUid = "ojgnfnbjckbpfaciphphehonokbggjhpnnoafack";
        /// <summary>
        /// Sent as DotNetVersion by the .NET events.
        /// </summary>
        private const string kRequiredDotNetVersion = "4_8";

        #endregion constants

        /// <summary>
        /// Set in the constructor; every event and every Offline check go through it.
        /// </summary>
        private GoogleAnalyticsHelper _analyticsRouter;
        /// <summary>
        /// The CommonParams setter keeps this non-null after construction.
        /// </summary>
        private AnalyticsCommonParams _commonParams = new AnalyticsCommonParams();
    }
}
