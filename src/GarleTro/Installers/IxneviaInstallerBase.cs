/*
 * Holds the installer's shared state and services. The constructor sets up options, settings,
 * analytics and the API client. InstallerState is the hub: subclasses react to it through
 * OnInstallerStateChanged, and outside code reacts through events. FetchInstallInfo asks the
 * server for install info in the background and passes a usable result to the subclass's
 * OnInstallInfoReady. Shutdown goes through ExitApplication, which reports finish analytics and
 * raises ShuttingDown before the Windows Forms application exits.
 */
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.Settings;
using GarleTro.Enums;
using GarleTro.Helpers;
using GarleTro.OWCommandLine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AsyncAction = GarleTro.InternetConnectionHelper.AsyncAction;

namespace GarleTro.Installers
{
    /// <summary>
    /// class the have all the installation logic
    /// </summary>
    public abstract class IxneviaInstallerBase
    {
        #region constatns

        public const string kIxneviaAPIURL = "https://api.vendor.example/";
        public const string kIxneviaAnalyticsURL = "https://analytics.vendor.example/";
        public const string kIxneviaAnalyticsNewURL = "http://analyticsnew.vendor.example/";
        public const string kIxneviaTrackingURL = "https://tracking.vendor.example/";
        protected const string kDefaultLanguage = "en";
        #endregion

        #region Properties

        public InstallerParamters GlobalParamters { get; private set; } = new InstallerParamters();

        protected static readonly ILogger _logger = LogHelper.GetLogger();

        public Dictionary<string, string> FinishTypeInfo { get; set; } = new Dictionary<string, string>();

        public IxneviaInstallerBase(Options options)
        {
            // Order matters below: settings load before MUIDSyncer reads and updates the machine
            // id, and the API client's MachineGuid is read only after that sync.
            Options = options;
            IxneviaAPI = new IxneviaAPI(kIxneviaAPIURL, kIxneviaAnalyticsURL, kIxneviaAnalyticsNewURL, kIxneviaTrackingURL);
            Language = options.TaggedData.Language ?? kDefaultLanguage;

            // Settings live in a Settings folder under the Ixnevia local app data path from
            // IxneviaTempFilename.
            SettingsCommon = new SettingsCommon(Path.Combine(IxneviaTempFilename.IxneviaLocalAppData, "Settings"));
            SettingsCommon.LoadPagesSync();

            MUIDSyncer.SyncMUID(SettingsCommon, Options);


            AnalyticsHelper = new GoogleAnalyticsHelper(SettingsCommon,
                kGaTrackingId,
                TenDigitsSemiUniqueOW_Name,
                Options.Silent,
                Options.Offline,
                IxneviaAPI);

            // A missing partner id is reported as 0, the same value RequestInstallInfo sends to
            // GetInstallInfo.
            AnalyticsHelper.PartnerID = options.TaggedData.PartnerId ?? 0;
            Analytics = new IxneviaInstallerAnalytics(AnalyticsHelper);

            IxneviaAPI.MachineGuid = SettingsCommon.Basic.MachineUID.Value;
        }

        public virtual void Init()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // The machine id falls back to "unknown" when any part of the chain is null, and the
            // extension id falls back to "electron"; appstoreUUID may be null.
            args.Add("existingUUID", SettingsCommon?.Basic?.MachineUID?.Value ?? "unknown");
            args.Add("appstoreUUID", Options.TaggedData?.GUID);
            args.Add("uid", Options.TaggedData?.ExtensionId ?? "electron");
            Analytics.InstallerLaunched(false, "", args);
        }

        public GoogleAnalyticsHelper AnalyticsHelper { get; private set; }

        public IxneviaInstallerAnalytics Analytics { get; private set; }

        public SettingsCommon SettingsCommon { get; protected set; }

        public IxneviaAPI IxneviaAPI { get; private set; }

        public Options Options { get; private set; }

        /// <summary>
        /// Set when initializing the installer
        /// </summary>
        public string Language { get; set; }

        public bool IsSilentInstall { get; protected set; }

        public bool IsdotNetSetup { get; protected set; }

        /// <summary>
        /// Set after the installer installed
        /// </summary>
        public eInstallerFinishTypes FinishType { get; set; }

        /// <summary>
        /// The current state of the installer
        /// </summary>
        public eInstallerState InstallerState
        {
            get
            {
                return _state;
            }

            set
            {
                // The old state is captured under _sync, and the handler runs after the lock is
                // released, so handlers can set the state again, as the Electron chain does.
                eInstallerState prevState;
                lock (_sync)
                {
                    prevState = _state;
                    // Assigning the current state does nothing: no handler runs and no event is
                    // raised.
                    if (_state == value)
                        return;

                    _state = value;
                }

                OnInstallerStateChanged(prevState, value);
            }
        }

        /// <summary>
        /// Is the installer supporting video encoding
        /// </summary>
        public bool VideoEncoderSupport { get; private set; }


        /// <summary>
        /// The time it takes to enter each one of the states
        /// </summary>
        public Dictionary<string, double> StateTimes
        {
            // This base returns null here and for the next three properties.
            get
            {
                return null;
            }
        }

        public List<string> RecommendedAppsToInstall
        {
            get
            {
                return null;
            }
        }

        public Dictionary<string, BundledApp> BundledAppsData
        {
            get
            {
               return null;
            }
        }

        public ContentRecommendation ContentRecommendation
        {
            get
            {
                return null;
            }
        }

        public virtual bool IsDotNetVersionStandsForPrerequisite()
        {
            return true;
        }

        #endregion

        #region Public Methods
        public event EventHandler<InstallerStateChangedEventArgs> InstallerStateChanged;
        public event EventHandler<FileDownloadProgressEventArgs> FileDownloadProgressChanged;
        public event EventHandler<EventArgs> ShuttingDown;

        public void ExitReporting(ExitReason exitReason)
        {
            // The exit reason is reported first, then the finish type with FinishTypeInfo.
            Analytics.InstallerExit(exitReason);

            Analytics.InstallerFinished(FinishType, FinishTypeInfo);
        }

        #endregion

        #region Protected methods

        protected virtual void OnInstallerStateChanged(eInstallerState old, eInstallerState state)
        {
            // Raised on whichever thread set the state, so with the Electron installer,
            // subscribers can be called from background threads.
            InstallerStateChanged?.Invoke(this, new InstallerStateChangedEventArgs
            {
                InstallerState = state,
                PrevState = old
            });
        }

        protected void FetchInstallInfo()
        {
            // A second call while a fetch is running only logs a warning; any other state,
            // including an earlier error, starts a new fetch.
            if (InstallerState == eInstallerState.FetchingSetupLink)
            {
                _logger.LogWarning("Already downloaded setup url");
                return;
            }
            InstallerState = eInstallerState.FetchingSetupLink;

            new AsyncAction(() =>
            {
                _logger.LogInfo("Reading Setup Url location");
                
                // The fixed install API address is tried first, and the default address (null
                // override) only if that fails; if both fail, the state becomes ErrorState.
                if (RequestInstallInfo("https://installapi.vendor.example") || RequestInstallInfo()) 
                {
                    return;
                }

                InstallerState = eInstallerState.ErrorState;
            }).BeginInvoke(null, null);
        }

        protected abstract void OnInstallInfoReady(InstallInfoResult installInfoResult);


        protected bool RequestInstallInfo(string apiUrlOverride = null, bool isSilent = false)
        {
            // A non-empty Options.APIUrlOverride wins over the apiUrlOverride argument, so when it
            // is set, both attempts in FetchInstallInfo use the same address.
            string urlOverride = String.IsNullOrEmpty(Options.APIUrlOverride) ? apiUrlOverride : Options.APIUrlOverride;
            return InternetConnectionHelper.WebAction(() =>
            {
                try
                {
                    // Error and ClientSideError results become exceptions below; any other result
                    // goes to OnInstallInfoReady inside this same call.
                    InstallInfoResult installInfo = IxneviaAPI.GetInstallInfo(Options.TaggedData?.PartnerId ?? 0,
                    string.Empty, Options.TaggedData.ExtensionId, Options.TaggedData.AppChannel, urlOverride, Language,
                    GetDetections(), GetSystemInfoJson());
                    

                    // parse the relay result
                    if (installInfo.Result == eAPIResult.Error)
                        throw new Exception("Unable to parse Setup info from the server");

                    if (installInfo.Result == eAPIResult.ClientSideError)
                        throw new Exception("Client side error");

                    OnInstallInfoReady(installInfo);
                }
                catch (Exception e)
                {
                    _logger.LogCriticalEx("error get install info from server", e);
                    // Exceptions are logged and rethrown so InternetConnectionHelper.WebAction
                    // sees the failure; the values passed after the action are 5 and 2000 when
                    // isSilent, otherwise 2 and 1000.
                    throw e;
                }
            }, isSilent ? 5 : 2, isSilent ? 2000 : 1000);
        }

        /// <summary>
        /// This hook and the next default to empty strings sent with the install-info request;
        /// subclasses may override them.
        /// </summary>
        protected virtual string GetDetections()
        {
            return string.Empty;
        }

        protected virtual string GetSystemInfoJson()
        {
            return String.Empty;
        }

        #endregion

        #region private methods

        protected void InvokeFileDownloadProgressChanged( FileDownloadProgressEventArgs args)
        {
            FileDownloadProgressChanged?.Invoke(this, args);
        }

        protected void ExitApplication()
        {
            // Finish analytics and ShuttingDown subscribers run before Application.Exit is
            // requested.
            InvokShuttingDown();
            Application.Exit();
        }

        protected void InvokShuttingDown()
        {
            Analytics?.InstallerFinished(FinishType, FinishTypeInfo);
            ShuttingDown?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        private const string kGaTrackingId = "<GA_TRACKING_ID>";

        /// <summary>
        /// The InstallerState setter writes this under _sync; its getter reads it without the lock.
        /// </summary>
        protected eInstallerState _state;
        /// <summary>
        /// Object for sync changing state
        /// </summary>
        protected object _sync = new object();

        protected InstallIxneviaSetupCallback _instllationResultCallback;

        /// <summary>
        /// Create a Semi unique number for the OW_name
        /// </summary>
        public static string TenDigitsSemiUniqueOW_Name
        {
            get
            {
                // A new Random is created on each read, so each access gives a fresh value, which
                // is logged.
                var rnd = new Random();
                // Next(1000000000, int.MaxValue) returns 1000000000 to 2147483646, so the number
                // always has ten digits and Substring(0, 10) returns all of it, e.g. 1234567890.
                int randNum = rnd.Next(1000000000, int.MaxValue);
                var appendedNum = randNum;
                var tenDigitsNumber = appendedNum.ToString().Substring(0, 10);

                _logger.LogInfo($"OW Installer - TenDigitsSemiUniqueOW_Name: {tenDigitsNumber}");
                return tenDigitsNumber;
            }


        }
    }
}
