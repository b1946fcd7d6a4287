using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Net;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32.TaskScheduler;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Management;
using System.Media;
using System.Xml.Serialization;
using AllaRel;
using System.Security;
using System.Security.Principal;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Settings;
using System.Security.Cryptography;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.Enums;
using GarleTro;
using GarleTro.Enums;
using GarleTro.Helpers;
using GarleTro.DownloadHelpers;
using GarleTro.OWCommandLine;
using MessageBox = System.Windows.Forms.MessageBox;
using GarleTro.WareDetection;
using GarleTro.Installers;
using ShellLinkHelper;
using AsyncAction = GarleTro.InternetConnectionHelper.AsyncAction;
using IPersistFile = System.Runtime.InteropServices.ComTypes.IPersistFile;

namespace GarleTro
{
    /// <summary>
    /// Holds the state of one installer run. Most instance members are reached through the
    /// InstallerState setter. The static members also serve CompleteOfflineInstallation, which runs
    /// with no instance, so they must not depend on constructor work there.
    /// </summary>
    public class IxneviaInstaller : IIxneviaInstaller
    {
        /// <summary>
        /// Environment variable set only on 64-bit Windows. When it is missing,
        /// GetEnvironmentVariable returns null and the ?? fallbacks use the plain Program Files
        /// folder, so 32-bit machines get "...\Program Files\Ixnevia\".
        /// </summary>
        private const string kProgramFilesX86 = "PROGRAMFILES(X86)" ;
        private const string kInstallerExitAuditingEventCategory = "Installer Exit";
        private const string kDefaultLanguage = "en";

		internal const bool V_SilentMode = true;      
        private OWCommandLine.Options _options;
        /// <summary>
        /// User and server choices read by many steps: TargetPath, LaunchOnWindowsStarts, the
        /// desktop shortcut flags, CleanPreviousSettings, Experiments and the consent fields copied
        /// into FirstRun.xml.
        /// </summary>
        public InstallerParamters GlobalParamters { get; private set; } = new InstallerParamters();
        /// <summary>
        /// Chooses between IxneviaLauncher.exe and Ixnevia.exe for launching and for the startup
        /// registry value. It also chooses between the 4.8 check and the 3.5 check in
        /// IsDotNetVersionStandsForPrerequisite. The constructor sets it to true.
        /// </summary>
        public bool IsdotNetSetup { get; set; } = true;

        /// <summary>
        /// Lock for two things: starting the setup-link fetch in getSetupAndGamesListUrlsAsync, and
        /// keeping the offline install callback apart from Application.Exit in
        /// LaunchIxneviaAndCloseInstallerAsync.
        /// </summary>
        private object m_SyncObject = new object();

		/// <summary>
		/// Static, so CompleteOfflineInstallation and the static registry writers can read it. It
		/// stays 0 unless the tagged data carries a partner id. It is sent to the install-info API,
		/// written to the registry and copied into FirstRun.xml.
		/// </summary>
		public static int PartnerID;
		internal const string k_TeamSpeakClientAnalyticsIdentifyer = "TeamSpeakClient";        
        internal const string k_SilentInstallPrefix = "Silent_";
        internal const string k_TeamSpeakInstallPrefix = "TeamSpeak_";
        internal const string k_ManualInstallPrefix = "Manual_";		
		        
        private static string m_IxneviaAppDataPath;
		/// <summary>
		/// Computed on first read as LocalApplicationData plus "Ixnevia\", with a trailing
		/// backslash. cleanIxneviaLocalAppData walks this folder.
		/// </summary>
		public static string IxneviaAppDataPath
		{
			get
			{
				if (String.IsNullOrEmpty(m_IxneviaAppDataPath))
				{
					m_IxneviaAppDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),  "Ixnevia\\");
				}
				return m_IxneviaAppDataPath;
			}
		}

        public const string k_IxneviaAPIURL = "https://api.vendor.example/";
        public const string k_IxneviaAnalyticsURL = "https://analytics.vendor.example/";
        public const string k_IxneviaAnalyticsNewURL = "http://analyticsnew.vendor.example/";
        public const string k_IxneviaTrackingURL = "https://tracking.vendor.example/";
        
		/// <summary>
		/// Same file name for two files: the FirstRun.xml that WriteFirstRunData writes into local
		/// app data, and the one TryLoadingOfflineFirstRun reads from beside an offline installer.
		/// </summary>
		private const string k_IxneviaFirstRun = "FirstRun.xml";
		private const string k_IxneviaLauncher = "IxneviaLauncher.exe";
        private const string k_IxneviaExecutable = "Ixnevia.exe";
        /// <summary>
        /// Arguments for starting the client silently: -silent for the plain executable,
        /// -ixneviasilent for the launcher. RegisterIxneviaOnStartup and SetRunOnStartup use the
        /// same split.
        /// </summary>
        private const string k_IxneviaSilentCommandLineArgument = "-silent";
        private const string k_IxneviaLauncherSilentCommandLineArgument = "-ixneviasilent";

		/// <summary>
		/// Folder names under local app data. cleanIxneviaLocalAppData uses them to decide what it
		/// keeps: the cache folder whole, the log folder's InstallerTrace files, and the settings
		/// folder's basic settings page.
		/// </summary>
		private const string k_InstallerCacheFolderName = "InstallerCache";
        private const string k_InstallerLogsFolderName = "Log";
        private const string kInstallerAppsLogsFolderName = "Apps";
        private const string k_InstallerSettingsFolderName = "Settings";
        private const string kInstallerSettingsBackupsFolderName = "bak";
        private const string k_InstallerSettingsBasicFileName = "SettingsPageBasic.xml";
		private const string k_LocalizationAssemblyName = "OWResources";

        private const string k_IxneviaVC100MsiFileName = "Ixnevia.Setup.VC100CRTx64.Dist.msi";
        /// <summary>
        /// .NET web installer that LaunchDotNetInstallation expects inside
        /// ProgramData\Ixnevia\Setup. This file does not put it there.
        /// </summary>
        private const string k_dotNet48WebInstaller = "ndp48-web.exe";
        /// <summary>
        /// File name used for the setup in temp, for the saved copy under ProgramData, and for the
        /// setup expected next to an offline installer.
        /// </summary>
        private const string k_offlineIxneviaSetupFileName = "IxneviaSetup.exe";
        private const string k_IxneviaRegistryKeyName = "Ixnevia";
        private const string k_IxneviaPartnerCreationDateRegistryKeyName = "PartnerCreationDate";
        private const string k_IxneviaRegistryKeyCurrentVersionName = "CurrentVersion";
        /// <summary>
        /// launchSetup appends this to every setup command line, so the setup never handles .NET
        /// itself; the installer's own prerequisite state does that.
        /// </summary>
        private const string k_IxneviaSetupIgnoreDotnet = "-ignoredotnet";
        /// <summary>
        /// Base wait for the setup process. tryInstallIxnevia adds 600000 ms when .NET 4.8 was not
        /// detected.
        /// </summary>
        private const int k_InstallationTimeoutInSeconds = 360;
        private const int k_VC100InstallationTimeoutInSeconds = 30;
        private const int k_MaximumMSILogsToSend = 5;

        /// <summary>
        /// Tracking id, set by GeneratePartnerClientNameAndSetDesktopIcon and handed to the
        /// analytics helper in the constructor.
        /// </summary>
        private string m_GoogleAnalyticsID;
        /// <summary>
        /// Install folder. initIxneviaTargetPath sets the default and InstallIxneviaSetup replaces
        /// it with the chosen path. Launching, shortcuts, the startup value and the built-in app
        /// lookup all read it, so it must be final before any of them runs.
        /// </summary>
        internal string m_IxneviaTargetDir;
        private bool m_NoAutoLaunch;
		private IxneviaAPI m_IxneviaAPI; 
		/// <summary>
		/// Per-user Start Menu\Programs folder and its Ixnevia subfolder. setProgramFilesShortcut
		/// writes the link into the subfolder and looks for old partner folders under the parent.
		/// </summary>
		private string m_StartMenuFolder;
        private string m_PartnerStartMenuFolder;
        /// <summary>
        /// Set by launchSetup, and left null when the launch fails. IxneviaInstallationIsInProgress
        /// checks it.
        /// </summary>
        private Process m_SetupProcess;

        /// <summary>
        /// One helper per download step. Each is built with the state that follows its step, and
        /// the code here reads or overrides a helper's NextState when a step is skipped.
        /// </summary>
        private DownloadSetupHelper m_setupDownloadHelper;
        private DownloadGamesListHelper m_gameslistDownloadHelper;
        private DownloadBundledAppsHelper m_bundledAppsDownloadHelper;
        private DownloadDefaultExtensionHelper m_DefaultExtensionDownloadHelper;
        /// <summary>
        /// Result callback stored by StartInstallationProcess or SetInstallationResultCallback.
        /// installIxnevia passes it to the background setup run.
        /// </summary>
        private InstallIxneviaSetupCallback m_instllationResultCallback;

        /// <summary>
        /// Cache for AssemblyVersion(). It is filled on first call and then reused.
        /// </summary>
        private static string m_AssemblyVersion;
        
        /// <summary>
        /// Loaded embedded assemblies keyed by resource name, ignoring case. loadAssemblyByName
        /// returns null while this is still null, so the constructor creates it before hooking
        /// AssemblyResolve.
        /// </summary>
        private static Dictionary<string, Assembly> s_LoadedAssemblies;        
        
        /// <summary>
        /// Starts with an empty delegate, so raising it with no subscribers does not throw.
        /// LaunchIxneviaAndCloseInstallerAsync raises it before the application exits.
        /// </summary>
        public event EventHandler<EventArgs> ShuttingDown = delegate
        {
        };

        /// <summary>
        /// Builds the whole run from the command-line options. The order matters: the logger,
        /// culture, settings and MUID must exist before the analytics helper and API client that
        /// use them, and the launch event is sent last.
        /// </summary>
        public IxneviaInstaller(Options i_Options)
        {
            _options = i_Options;

			// Captured once here. GetSystemInfoJson serializes it into every install-info request.
			SystemInfo = SystemInfo.Create();

            LogInfo("Initializing Installer Object");

            m_NoAutoLaunch = _options.NoAutoLaunch;
            IsdotNetSetup = true;
            // Sets the static DotNET45instlled flag as well. tryInstallIxnevia uses it to pick the
            // setup timeout.
            DotNET45instlled = IsDotNetVersionStandsForPrerequisite();
            // Both come from Silent or Headless. IsSilentInstall has a public setter and steers
            // later behaviour; IsStartedAsSilentInstall keeps the starting value, which the launch
            // analytics event reports.
            IsStartedAsSilentInstall = _options.Silent || _options.Headless;
            IsSilentInstall = _options.Silent || _options.Headless;

            // Created before the satellite load and the AssemblyResolve hook below. Otherwise
            // loadAssemblyByName would return null for every request.
            s_LoadedAssemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

            // Sets OfflineInstaller and InstallerExecutePath before InitializeInstaller reads
            // them.
            InitializeOfflineInstallerParameters();

            m_setupDownloadHelper = new DownloadSetupHelper(this, eInstallerState.DownloadingGamesList, _options.Tester, 600000);
            m_gameslistDownloadHelper = new DownloadGamesListHelper(this, eInstallerState.DownloadingBundledApps);
            m_bundledAppsDownloadHelper = new DownloadBundledAppsHelper(this, eInstallerState.SetupReadyForInstall);
            m_DefaultExtensionDownloadHelper = new DownloadDefaultExtensionHelper(this, eInstallerState.InstalledSuccessfully);
                        
			// Only a present partner id overwrites the static. A run without one keeps the current
			// value, which is 0 by default.
			if(_options.TaggedData.PartnerId.HasValue)
            {
                PartnerID = _options.TaggedData.PartnerId.Value;
            }
			PartnerExtensionId = _options.TaggedData.ExtensionId;

            // Falls back to "en". A tag that is not a valid culture makes the CultureInfo
            // constructor throw; the empty catch swallows that and leaves CurrentCultureInfo as it
            // was, null on a first run.
            Language = _options.TaggedData.Language ?? kDefaultLanguage;
            try
            {
                if(Language != null)
                {
                    // The CurrentCultureInfo setter also loads the matching satellite assembly and
                    // switches this thread's UI culture.
                    CurrentCultureInfo = new System.Globalization.CultureInfo(Language);
                }
            }
            catch(Exception)
            {
            }

            // From here on, a failed assembly load is answered from the embedded GarleTro.Lib.*
            // resources.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssemblies;

			//Load Installer Resources
			ensureLocalizationSatellite(System.Threading.Thread.CurrentThread.CurrentUICulture);
            
            // Settings live in a Settings folder under IxneviaTempFilename.IxneviaLocalAppData.
            // Pages are loaded synchronously because the MUID sync and the analytics setup below
            // read them at once.
            m_SettingsCommon = new IxneVia.Client.CommonUtils.Settings.SettingsCommon(Path.Combine(IxneviaTempFilename.IxneviaLocalAppData, k_InstallerSettingsFolderName));
            m_SettingsCommon.LoadPagesSync();
            MUIDSyncer.SyncMUID(m_SettingsCommon, _options);
            // Stores the analytics parameters from the command line and saves the basic page
            // without waiting.
            SettingsCommon.Basic.AnalyticsParameters.Value = _options.AnalyticsParameters;
            SettingsCommon.Basic.SaveAsync();
            Channel = _options.TaggedData.Channel;
            TesterMode = _options.Tester;
            AppChannel = _options.TaggedData.AppChannel;
            // Despite its name, it only sets the tracking id and the localization language list.
            // It must run before the analytics helper is built, because the helper takes
            // m_GoogleAnalyticsID.
            GeneratePartnerClientNameAndSetDesktopIcon();

            // Fixes the default target folder before any download or install step reads
            // m_IxneviaTargetDir. An existing installation directory takes precedence.
            initIxneviaTargetPath();
            // Per-user Programs folder taken from CurrentUserUtils, with the Ixnevia subfolder
            // next.
            m_StartMenuFolder = Path.Combine(CurrentUserUtils.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
            m_PartnerStartMenuFolder = Path.Combine(m_StartMenuFolder, "Ixnevia");

			// Reading TenDigitsSemiUniqueOW_Name here creates and logs the random ten-digit name
			// on first use.
			GoogleAnalyticsHelper GA = new GoogleAnalyticsHelper(m_SettingsCommon, m_GoogleAnalyticsID, TenDigitsSemiUniqueOW_Name, _options.Silent, _options.Offline);
			
			// Single API client. The install-info and game-list requests and the analytics helper
			// all use this instance.
			m_IxneviaAPI = new IxneviaAPI(k_IxneviaAPIURL,
										    k_IxneviaAnalyticsURL,
                                            k_IxneviaAnalyticsNewURL,
                                            k_IxneviaTrackingURL);											
			GA.PartnerID = PartnerID;
			GA.IxneviaAPI = m_IxneviaAPI;
            Analytics = new IxneviaInstallerAnalytics(GA);
			// The machine id comes from the settings after MUIDSyncer ran, so the API and the
			// analytics properties below see the same value.
			m_IxneviaAPI.MachineGuid = m_SettingsCommon.Basic.MachineUID.Value;
            var analyticsProperties = new Dictionary<string, string>();
            analyticsProperties.Add("existingUUID", SettingsCommon.Basic.MachineUID.Value);
            analyticsProperties.Add("appstoreUUID", _options.TaggedData.GUID);
            // Reports the start with the silent flag and the installed .NET versions, which
            // AvailableDotNetVersionsInstalled reads from the registry during construction.
            Analytics.InstallerLaunched(IsStartedAsSilentInstall, AvailableDotNetVersionsInstalled(), analyticsProperties);
        }

        public void Init()
        {
            
        }

		/// <summary>
		/// Filled from the install-info reply and copied into FirstRunData by GenerateFirstRunData.
		/// </summary>
		private string m_Ftue;
        private string m_GaId;
        private string m_DefualtSkinId = string.Empty;
        /// <summary>
        /// Extension ids to install as recommendations. HandleCriInstallExtensions and
        /// SetRecommendedAppsShortcuts look them up in BundledAppsData, and FirstRunData.CRIApps
        /// refers to this same list.
        /// </summary>
        public System.Collections.Generic.List<string> RecommendedAppsToInstall { get; private set; } = new List<string>();		

        /// <summary>
        /// Apps written into FirstRun.xml. downloadBundledApps clears and refills it, so entries
        /// added before that step are dropped. installBundledApps may set an entry's OpkPath to
        /// null and FailedDownload to true.
        /// </summary>
        private List<BundledApp> m_BundledAppsList = new List<BundledApp>();

        public const string k_Ixnevia = "Ixnevia";

        private SettingsCommon m_SettingsCommon;
        private static string s_IxneviaInstallerCacheFolder;
        /// <summary>
        /// Static so the static registry writer can fall back to it. Assign it through
        /// CurrentCultureInfo so the satellite load and the UI culture follow.
        /// </summary>
        private static System.Globalization.CultureInfo s_CurrentCultureInfo;

        public static string PartnerExtensionId;

        /// <summary>
        /// Accepts the request only in SetupReadyForInstall, and true means accepted, not
        /// installed. With skipClientRunningTest or no callback it switches to Installing at once.
        /// Otherwise a background check runs: an interactive run with the client open hands the
        /// process to the callback and stays in SetupReadyForInstall so the caller can try again; a
        /// silent run kills the client and proceeds.
        /// </summary>
        public bool StartInstallingState(bool skipClientRunningTest, ClientRunningCallback callback = null)
        {
            if (m_InstallerState != eInstallerState.SetupReadyForInstall)
            {
                s_Logger.LogWarning("request for start installing called when not in the right state");

                return false;
            }

            if (skipClientRunningTest || callback == null)
            {
                InstallerState = eInstallerState.Installing;

                return true;
            }

            new AsyncAction(delegate
            {
                Process ixneviaProcess;
                // Looks only at processes named "Ixnevia", and only the first one found is
                // returned.
                if (isIxneviaRunning(out ixneviaProcess) && !IsSilentInstall)
                {
                    callback(ixneviaProcess);
                }
                else
                {
                    if (ixneviaProcess != null)
                    {
                        ixneviaProcess.Kill();
                        // Waits 4 seconds after the kill so the process can end before Installing
                        // starts the setup over its files.
                        Thread.Sleep(4000);
                    }
                    InstallerState = eInstallerState.Installing;
                }
            }).BeginInvoke(null, null);

            return true;
        }
        /// <summary>
        /// Allowed only after the setup installed. The state action runs the .NET installer in the
        /// background and then moves to PostInstallation whatever the outcome.
        /// </summary>
        public bool StartInstallingDotNetPrerequisiteState()
        {
            if (m_InstallerState != eInstallerState.SetupInstalled)
            {
                s_Logger.LogWarning("request for start installing dot net called when not in the right state");

                return false;
            }

            InstallerState = eInstallerState.InstallingDotNetPrerequisites;

            return true;
        }
        /// <summary>
        /// The path taken from SetupInstalled when no .NET prerequisite is needed. It starts the
        /// registry, shortcut and first-run work.
        /// </summary>
        public bool StartPostInstallationState()
        {
            if (m_InstallerState != eInstallerState.SetupInstalled)
            {
                s_Logger.LogWarning("request for post installing called when not in the right state");

                return false;
            }

            InstallerState = eInstallerState.PostInstallation;

            return true;
        }

        /// <summary>
        /// Follows the same rule as initIxneviaTargetPath but is worked out on each read. With no
        /// installation found on 64-bit Windows it gives "C:\Program Files (x86)\Ixnevia\"; an
        /// existing directory is returned as the updater reports it.
        /// </summary>
        public string DefaultInstallLocation
        {
            get
            {
                var existingDirectory = GetExistingInstalledDirectory();
                if (existingDirectory != null)
                {
                    return existingDirectory;
                }
                return (Environment.GetEnvironmentVariable(kProgramFilesX86) ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) + "\\Ixnevia\\";
			}
        }

		/// <summary>
		/// True when the updater reports an install directory that exists on disk.
		/// </summary>
		public bool IsAlreadyInstalled
		{
			get
			{	
                return !String.IsNullOrEmpty(GetExistingInstalledDirectory());
			}
		}

        /// <summary>
        /// Set from the options at construction. InitializeInstaller sets it back to false when no
        /// offline setup could be started.
        /// </summary>
        public bool OfflineInstaller
        {
            get;
            set;
        }

		/// <summary>
		/// Sends the exit event, then the finish event. The download figures are attached only for
		/// the two download-related finish types, and only when their keys are missing, so a second
		/// call does not make Dictionary.Add throw on a duplicate key.
		/// </summary>
		public void ExitReporting(ExitReason exitReason)
		{
            Analytics.InstallerExit(exitReason);
            if (FinishType == eInstallerFinishTypes.CancelAfterStartDownload ||
                FinishType == eInstallerFinishTypes.DownloadFailed)
            {
                if (SetupDownloadHelper != null &&
                    SetupDownloadHelper.FileDownloadProgress != null)
                {
                    if (!FinishTypeInfo.ContainsKey("AverageDownloadRate"))
                    {
                        FinishTypeInfo.Add("AverageDownloadRate", SetupDownloadHelper.FileDownloadProgress.AverageDownloadRate.ToString());
                    }
                    if (!FinishTypeInfo.ContainsKey("BytesReceived"))
                    {
                        FinishTypeInfo.Add("BytesReceived", SetupDownloadHelper.FileDownloadProgress.BytesReceived.ToString());
                    }
                }
            }

			Analytics.InstallerFinished(FinishType, FinishTypeInfo);
		}

        public IxneviaInstallerAnalytics Analytics { get; private set; }

        /// <summary>
        /// Path of the running installer from the options. Its folder is searched for the offline
        /// setup, FirstRun.xml, .opk files and the non-admin installer.
        /// </summary>
        public string InstallerExecutePath { get; set; }

        public string InstallCriExtensionId { get; set; }

        private void InitializeOfflineInstallerParameters()
        {
            OfflineInstaller = _options.Offline;
            InstallerExecutePath = _options.SetupPath;
        }

        /// <summary>
        /// Runs the .NET installer on a worker thread. Failures are only logged: the state always
        /// moves on to PostInstallation, so the client installation completes even without .NET.
        /// </summary>
        private void InstallDotNetPrerequisitesAsync()
        {
            new AsyncAction(() =>
            {
                try
                {
                    InstallDotNetPrerequisites();
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("failed to install .NET Framework", ex);
                }

                InstallerState = eInstallerState.PostInstallation;
            }).BeginInvoke(null, null);
        }

        private void InstallDotNetPrerequisites()
        {
            Analytics.DotNetMissing(IsSilentInstall);

            LaunchDotNetInstallation();
        }

        /// <summary>
        /// Detected games as JSON for the install-info request. The result is an empty string when
        /// nothing is detected and null when detection throws.
        /// </summary>
        private string GetDetections()
        {
            try
            {
                IWareDetector detector = new GameDetector(null);
                var results = detector.Detect();
                var wares = new List<Detection>();
                foreach (var ware in results)
                {
                    wares.Add(ware.Get());
                }
                return wares.Count > 0 ? IxneVia.Client.CommonUtils.Utils.JsonUtils.Serialize(wares) : string.Empty;
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to get detections", ex);
                return null;
            }
        }

        public OWCommandLine.Options Options
        {
            get
            {
                return _options;
            }
        }

		public SystemInfo SystemInfo { get; private set; }

        /// <summary>
        /// Sends a deep clone when cloning and serializing work, and otherwise the live object. An
        /// exception in the fallback serialization reaches RequestInstallInfo's catch.
        /// </summary>
        private string GetSystemInfoJson()
        {
			if(SystemInfo == null)
			{
				return string.Empty;
			}
            
			try
			{
				return IxneVia.Client.CommonUtils.Utils.JsonUtils.Serialize(SystemInfo.Clone(true));
			}
			catch
			{
				return IxneVia.Client.CommonUtils.Utils.JsonUtils.Serialize(SystemInfo);					
			}
		}

        /// <summary>
        /// Only sets the tracking id and the languages en, de and pt.
        /// </summary>
        private void GeneratePartnerClientNameAndSetDesktopIcon()
        {
            m_GoogleAnalyticsID = "UA-00000000-0";
            LocalizationLanguages = new[] { kDefaultLanguage, "de", "pt" };
        }
        
		#region common special folders

		[DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
        [DllImport("Shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Unicode entry point used by the four common-folder properties. fCreate is passed as
        /// true, so the shell creates a missing folder.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHGetSpecialFolderPathW(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        private const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;
        private const int CSIDL_APPDATA = 0x001a;
        private const int CSIDL_COMMON_STARTMENU = 0x0016;
        private const int CSIDL_COMMON_PROGRAMS = 0x0017;
        private const int CSIDL_COMMON_STARTUP = 0x0018;

        /// <summary>
        /// All-users desktop, looked up again on every read. The call's return value is not
        /// checked; whatever is in the 512-character buffer is returned.
        /// </summary>
        public static string CommonDesktopFolder
        {
            get
            {
                StringBuilder sb = new StringBuilder(512);
                SHGetSpecialFolderPathW(IntPtr.Zero, sb, CSIDL_COMMON_DESKTOPDIRECTORY, true);
                return sb.ToString();
            }
        }
        /// <summary>
        /// All-users Start Menu, looked up the same way on each read.
        /// </summary>
        public static string CommonStartMenuFolder
        {
            get
            {
                StringBuilder sb = new StringBuilder(512);
                SHGetSpecialFolderPathW(IntPtr.Zero, sb, CSIDL_COMMON_STARTMENU, true);
                return sb.ToString();
            }
        }
        /// <summary>
        /// All-users Start Menu\Programs. The offline shortcut code creates and removes an Ixnevia
        /// folder here.
        /// </summary>
        public static string CommonProgramsFolder
        {
            get
            {
                StringBuilder sb = new StringBuilder(512);
                SHGetSpecialFolderPathW(IntPtr.Zero, sb, CSIDL_COMMON_PROGRAMS, true);
                return sb.ToString();
            }
        }
        /// <summary>
        /// All-users Startup folder, looked up the same way on each read.
        /// </summary>
        public static string CommonStartupFolder
        {
            get
            {
                StringBuilder sb = new StringBuilder(512);
                SHGetSpecialFolderPathW(IntPtr.Zero, sb, CSIDL_COMMON_STARTUP, true);
                return sb.ToString();
            }
        }

        #endregion

		#region member accessories

        /// <summary>
        /// Outcome reported by the finish event. InitializeInstaller sets CancelAfterStartDownload,
        /// and tryInstallIxnevia replaces it with success or SetupException once the setup process
        /// exits.
        /// </summary>
        public eInstallerFinishTypes FinishType { get; set; }
		
		public IxneVia.Client.API.IxneviaAPI IxneviaAPI
        {
            get
            {
                return m_IxneviaAPI;
            }
        }

		/// <summary>
		/// Extra key/value details sent with the finish event, filled by the install and exit
		/// paths.
		/// </summary>
		public Dictionary<string, string> FinishTypeInfo { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Despite the field-style name, a property that returns the user's temp path on each read.
        /// The setup temp paths are built under it.
        /// </summary>
        public string m_TempFolder
        {
            get
            {
                return Path.GetTempPath();
            }
        }
             
		public static string AssemblyVersion()
        {
            if (String.IsNullOrEmpty(m_AssemblyVersion))
            {
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location);
                m_AssemblyVersion = String.Format("{0}.{1}.{2}.{3}", assemblyName.Version.Major,
                                                                     assemblyName.Version.Minor,
                                                                     assemblyName.Version.Build,
                                                                     assemblyName.Version.Revision);
            }
            return m_AssemblyVersion;
        }
        
		/// <summary>
		/// Static flag, true when the 4.8 registry check passed. tryInstallIxnevia reads it to
		/// choose the setup timeout, and LaunchDotNetInstallation updates it after running the .NET
		/// installer.
		/// </summary>
		public static bool DotNET45instlled { get; set; } 
        /// <summary>
        /// Silent mode suppresses the running-client prompt, adds /q to the .NET installer, gives
        /// the API call larger helper values and launches the client on InstalledSuccessfully. It
        /// also decides whether FirstRun.xml takes its language from Language or from the UI
        /// culture.
        /// </summary>
        public bool IsSilentInstall { get; set; }
        public bool IsStartedAsSilentInstall { get; set; }
        public static string LoggerExtraInfo
        {
            get
            {
                return "Partner ID: " + PartnerID.ToString();
            }
        }

		#region Logger
        private static IxneVia.Client.CommonUtils.Logging.ILogger s_Logger = null;
        /// <summary>
        /// Created on first read. Code that uses s_Logger directly depends on an earlier read of
        /// Logger; in an instance run the constructor's first LogInfo call makes that read.
        /// </summary>
        private static ILogger Logger
        {
            get
            {
                if (s_Logger == null)
                    s_Logger = LogHelper.GetLogger();
                return s_Logger;
            }
        }
        #endregion

        public const string k_InstallerLoggerSubSystem = "Installer_Handled_Exception";

        /// <summary>
        /// Set by RequestInstallInfo. checkInstallerInitializationStatus treats a non-empty
        /// SetupUrl as the sign that initialization finished.
        /// </summary>
        internal string GameListGzipUrl { get; set; }
        internal string SetupUrl { get; set; }
        public string SetupVersion { get; set; }

        /// <summary>
        /// Bundled apps from the install-info reply, keyed by extension id.
        /// HandleCriInstallExtensions may add the recommended extension before downloadBundledApps
        /// walks them.
        /// </summary>
        public Dictionary<string, BundledApp> BundledAppsData { get; set; }

        internal InstallInfoResult InstallInfoResult { get; private set; }
        /// <summary>
        /// Raised on the fetch worker thread after the reply is stored, and before
        /// checkInstallerInitializationStatus may change the state.
        /// </summary>
        public event Action<InstallInfoResult> InstallInfoResultUpdate;

		/// <summary>
		/// Where the compressed setup is downloaded. With SetupVersion "1.0" it is
		/// "%TEMP%\1.0\IxneviaSetup.7z". SetupVersion must already be set, since Path.Combine
		/// throws on a null part.
		/// </summary>
		internal string Setup7ZipTempLocation
		{
			get
			{				
				return Path.Combine( Path.Combine(m_TempFolder, SetupVersion),"IxneviaSetup.7z" );			
			}
		}
        /// <summary>
        /// The setup's path in the same version folder. tryCopySetupToTemp copies to it and
        /// deletePreviouslyDownloadedSetup removes it.
        /// </summary>
        internal string SetupTempLocation
        {
            get
            {
                return Path.Combine(Path.Combine(m_TempFolder, SetupVersion), k_offlineIxneviaSetupFileName);
            }
        }
        /// <summary>
        /// ProgramData\Ixnevia\Setup\&lt;version&gt;\IxneviaSetup.exe. launchSetup runs this path
        /// whenever no explicit setup path is given, which is the online case.
        /// </summary>
        internal string SetupSavedLocation
        {
			get
			{
				return Path.Combine(Path.Combine(Path.Combine(IxneviaProgramsDataFolder, "Setup"), SetupVersion), k_offlineIxneviaSetupFileName);
			}
        }

        internal string IxneviaProgramsDataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixnevia");
            }
        }

        /// <summary>
        /// Also the folder from which LaunchDotNetInstallation runs the .NET web installer.
        /// </summary>
        internal string IxneviaProgramsDataSetupFolder
        {
            get
            {
                return Path.Combine(IxneviaProgramsDataFolder, "Setup");
            }
        }

        public SettingsCommon SettingsCommon { get { return m_SettingsCommon; } }

        public Dictionary<string, double> StateTimes { get; private set; }

        /// <summary>
        /// Recommendation from the server. HandleCriInstallExtensions turns it into a bundled app
        /// when its id is in RecommendedAppsToInstall.
        /// </summary>
        public ContentRecommendation ContentRecommendation { get; private set; }

        public bool VideoEncoderSupport { get; private set; }

        #region Locallization

        public static string[] LocalizationLanguages { get; set; }

        public static string Channel { get; set; }
        public static string AppChannel { get; set; }
        /// <summary>
        /// In tester mode InstallIxneviaSetup pauses 10 seconds and beeps before starting the
        /// setup.
        /// </summary>
        public bool TesterMode { get; set; }

        /// <summary>
        /// Created on first read under local app data. If creating the folder fails, the path is
        /// still cached and returned, and later writes there fail and are logged by their own
        /// callers.
        /// </summary>
        public static string IxneviaInstallerCacheFolder
        {
            get
            {
                if(String.IsNullOrEmpty(s_IxneviaInstallerCacheFolder))
                {
                    s_IxneviaInstallerCacheFolder = Path.Combine(IxneviaTempFilename.IxneviaLocalAppData, k_InstallerCacheFolderName);
                    try
                    {
                        if(!Directory.Exists(s_IxneviaInstallerCacheFolder))
                        {
                            Directory.CreateDirectory(s_IxneviaInstallerCacheFolder);
                        }
                    }
                    catch(Exception exception)
                    {
                        CatchException("Unable to create Ixnevia installer cache folder", exception);
                    }
                }
                return s_IxneviaInstallerCacheFolder;
            }
        }

        /// <summary>
        /// The setter only acts when the value changes. It loads the satellite before switching the
        /// UI culture so that resource lookups under the new culture can find it. Only the calling
        /// thread's UI culture changes.
        /// </summary>
        internal static System.Globalization.CultureInfo CurrentCultureInfo
        {
            get
            {
                return s_CurrentCultureInfo;
            }
            set
            {
                if(s_CurrentCultureInfo != value)
                {
                    s_CurrentCultureInfo = value;
                    ensureLocalizationSatellite(s_CurrentCultureInfo);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = s_CurrentCultureInfo;
                }
            }
        }

        /// <summary>
        /// For German the name is "de.OWResources.resources". loadAssemblyByName turns it into the
        /// embedded resource "GarleTro.Lib.de.OWResources.resources.dll" and the cache file
        /// "de\OWResources.resources.dll".
        /// </summary>
        private static void ensureLocalizationSatellite(System.Globalization.CultureInfo i_CultureInfo)
        {
            loadAssemblyByName(String.Format("{0}.{1}.resources", i_CultureInfo.TwoLetterISOLanguageName, k_LocalizationAssemblyName), i_CultureInfo);
        }
        #endregion

        /// <summary>
        /// Checks whether the current Windows identity is in the Administrators role.
        /// </summary>
        public bool IsRunAsAdmin
        {
            get
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
        public bool SendingLogsMailInProgress { get; set; }

        /// <summary>
        /// True while the setup process started by launchSetup is still running. Properties that
        /// throw InvalidOperationException on a process with nothing to report are caught, and the
        /// result is then false.
        /// </summary>
        internal bool IxneviaInstallationIsInProgress
        {
            get
            {
                bool result = false;
				try
				{
					result = (m_SetupProcess != null &&
                                 !String.IsNullOrEmpty(m_SetupProcess.ProcessName) &&
                                 !m_SetupProcess.HasExited &&
								 m_SetupProcess.StartTime < DateTime.Now);
				}
				catch(InvalidOperationException ex)
				{
					LogInfo("Error retreiving Setup Process had exited: " + ex?.ToString());
				}
				return result;
            }
        }

        public string Language{ get; set; }
		
		#endregion
		
		#region Tasks methods
		
		/// <summary>
		/// Uses an existing installation folder when one is found; otherwise Program Files (x86),
		/// or Program Files on 32-bit Windows, plus "Ixnevia\". The path ends with a backslash.
		/// </summary>
		internal void initIxneviaTargetPath()
        {	
			// The default is chosen first, and the install directory reported by the updater
			// replaces it only when that folder exists. A failed check keeps the default.
			m_IxneviaTargetDir = (Environment.GetEnvironmentVariable(kProgramFilesX86) ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) + "\\Ixnevia\\";
			string autoPartnerPath = TelviZa.CommonUpdaterMethods.GetIxneviaInstallDirectory();
			try
			{	
				if (System.IO.Directory.Exists(autoPartnerPath))
				{
					m_IxneviaTargetDir = autoPartnerPath;
				}
			}

			catch(Exception exception)
			{
				CatchException("Unable to determine if ixnevia is already installed", exception);
			}            
        }

        /// <summary>
        /// Runs on a worker thread and reports through the callback. An unexpected exception sets
        /// ErrorState on the field alone, so no state event fires, and the callback gets
        /// InstallationFatalError.
        /// </summary>
        private void installIxneviaSetupAsync(string i_Path, InstallIxneviaSetupCallback i_Callback)
        {
            new AsyncAction(() =>
            {
                try
                {
                    // The game list was downloaded in an earlier state; it is unpacked before the
                    // setup runs.
                    ExtractGzippedGameList();
                    // SetupTempLocation is used here only as a copy target, and no copy is
                    // requested. The setup that runs is SetupSavedLocation, because
                    // tryInstallIxnevia gets no path on this route.
                    eIxneviaInstallationResult installationResult = InstallIxneviaSetup(i_Path, SetupTempLocation, false);
                    i_Callback(installationResult);
                }
                catch (Exception ex)
                {
                    s_Logger.LogCriticalEx("unexpected error occurred", ex);
                    m_InstallerState = eInstallerState.ErrorState;
                    i_Callback(eIxneviaInstallationResult.InstallationFatalError);
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Runs the setup and returns the result. It sets Installing first, then SetupInstalled on
        /// success or ErrorState otherwise. m_IxneviaTargetDir is replaced by i_Path, so later
        /// shortcut and registry steps use this folder.
        /// </summary>
        internal eIxneviaInstallationResult InstallIxneviaSetup(string i_Path, 
                                                                  string i_SetupPath,
                                                                  bool i_CopySetupToTempLocation)
        {
            InstallerState = eInstallerState.Installing;

            // A failed copy records the step and returns while the state is still Installing.
            // FinishType and the error state are left to the caller.
            if (i_CopySetupToTempLocation)
            {
                if (!tryCopySetupToTemp(i_SetupPath))
                {
                    FinishTypeInfo.Add("Step", "unable to copy " + i_SetupPath);

                    return eIxneviaInstallationResult.InstallationFailed;
                }
            }

			m_IxneviaTargetDir = i_Path;

			Process ixneviaProcess;
            Process ixneviaStoreProcess;
            // The client and the store process are killed in separate try blocks, so a failure
            // with one does not stop the other. After each kill the code waits 2 seconds.
            if (isIxneviaRunning(out ixneviaProcess, out ixneviaStoreProcess))
            {
                s_Logger.LogWarning("Seems like we are installing while Ixnevia is running, trying to close it.");

                try
                {
                    if (ixneviaProcess != null)
                    {
                        ixneviaProcess.Kill();
                        Thread.Sleep(2000);
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    if (ixneviaStoreProcess != null)
                    {
                        ixneviaStoreProcess.Kill();
                        Thread.Sleep(2000);
                    }
                }
                catch (Exception)
                {

                }
            }

            if (TesterMode)
            {
                LogInfo("Tester mode - 10 seconds idle now...");
                Thread.Sleep(10000);
                System.Media.SystemSounds.Beep.Play();
            }

            // Success goes through the setter, so SetupInstalled is announced. Other results only
            // write the field. A failing setup exit code has already raised ErrorState inside
            // tryInstallIxnevia, but a timeout or fatal error raises no event.
            var installationResults = tryInstallIxnevia();
            if (installationResults == eIxneviaInstallationResult.InstalledSuccesfully)
            {
                InstallerState = eInstallerState.SetupInstalled;
                return installationResults;
            }

            m_InstallerState = eInstallerState.ErrorState;
            return installationResults;
        }

        /// <summary>
        /// Overwrites any earlier copy. On failure it logs, creates a folder under temp named ow_
        /// plus a random number, and tries the same copy to SetupTempLocation once more. Returns
        /// false only when both copies fail.
        /// </summary>
        private bool tryCopySetupToTemp(string i_SetupPath)
        {
            try
            {
                File.Copy(i_SetupPath, SetupTempLocation, true);
            }
            catch (Exception ex)
            {
                Logger.HandleCatch(ex, String.Format("Unable to copy setup file: {0} to: {1}", i_SetupPath, SetupTempLocation));

                try
                {                    
                    Random rnd = new Random();
                    Directory.CreateDirectory(Path.Combine(m_TempFolder, "ow_" + rnd.Next().ToString()));
                    File.Copy(i_SetupPath, SetupTempLocation, true);
                }
                catch (Exception ex2)
                {
                    Logger.HandleCatch(ex2, String.Format("Unable to copy msi file: {0} to: {1}", i_SetupPath, SetupTempLocation));                    

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the setup silently into m_IxneviaTargetDir and waits for it. A timeout returns
        /// InstallationTimedout without setting FinishType or the state. A launch failure or any
        /// exception returns InstallationFatalError.
        /// </summary>
        private eIxneviaInstallationResult tryInstallIxnevia(string steupPath = null)
        {
            try
            {
                eIxneviaInstallationResult setupResult = eIxneviaInstallationResult.NotInstalled;
                // The target path is quoted as part of the whole "/TargetDir=" switch, so a
                // Program Files path with spaces stays one argument. Its closing backslash is
                // dropped, or it would escape the closing quote.
                var setupInstallArgs = "/S \"/TargetDir=" + m_IxneviaTargetDir.TrimEnd('\\') + "\" ";
                // A failed launch leaves m_SetupProcess null. WaitForExit then throws, and the
                // catch below turns that into InstallationFatalError.
                launchSetup(setupInstallArgs, steupPath, out m_SetupProcess);
                Analytics.InstallingSetup();
                // With .NET 4.8 present the wait is 0 + 360 × 1000 = 360000 ms, or 6 minutes.
                // Without it the wait is 600000 + 360000 = 960000 ms, or 16 minutes. On timeout
                // the process is left running.
                if (m_SetupProcess.WaitForExit((DotNET45instlled ? 0 : 600000) + k_InstallationTimeoutInSeconds * 1000))
                {
                    // Only the Success member counts as installed; every other exit code is
                    // reported as a setup failure.
                    eNsisExitCode setupExitCode = (eNsisExitCode)m_SetupProcess.ExitCode;
                    LogInfo("Ixnevia Installer - NsisexitCode: " + setupExitCode);
                    if (setupExitCode == eNsisExitCode.Success)
                    {
                        // IxneviaInfo is assigned the channel and the partner id after a
                        // successful run. Whether the assignments persist depends on IxneviaInfo.
                        IxneviaInfo owInfo = new IxneviaInfo(IxneviaInfo.IxneviaInfoFile);
                        owInfo.Channel = Channel;
                        owInfo.PartnerId = PartnerID;
                        FinishType = eInstallerFinishTypes.InstalledSuccesfully;
                        setupResult = eIxneviaInstallationResult.InstalledSuccesfully;
                    }
                    else
                    {
                        FinishType = eInstallerFinishTypes.SetupException;
                        FinishTypeInfo.Add("NsisexitCode", setupExitCode.ToString());
                        Logger.LogError("Installation Failed - code: {0}", setupExitCode);
                        // The analytics text carries the exit code and the Windows major.minor
                        // version, for example "OS: 10.0".
                        Analytics.InstallerExitCode("Setup Exit Code: " + setupExitCode.ToString() + " OS: " + Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString());
                        FinishType = eInstallerFinishTypes.SetupException;
                        // Goes through the setter, so ErrorState is announced here, before
                        // InstallIxneviaSetup writes the same value to the field.
                        InstallerState = eInstallerState.ErrorState;
                        setupResult = eIxneviaInstallationResult.InstallationFailed;
                    }
                }
                else
                {
                    setupResult = eIxneviaInstallationResult.InstallationTimedout;
                    return setupResult;
                }

                return setupResult;
            }
            catch (Exception ex)
            {
                Logger.LogErrorEx("tryInstallIxnevia error:", ex);
                return eIxneviaInstallationResult.InstallationFatalError;
            }
        }		

        /// <summary>
        /// Reports the finish, starts the client unless this is a silent run with NoAutoLaunch, and
        /// then closes the installer on a worker thread. An interactive run starts
        /// IxneviaLauncher.exe with no arguments. A silent run with the launcher build passes
        /// "-silent  -ixneviasilent -frominstaller", and a silent run of the plain build starts
        /// Ixnevia.exe -silent.
        /// </summary>
        public void LaunchIxneviaAndCloseInstallerAsync(bool i_Silent)
        {
            LogInfo("Ixnevia setup - launching Ixnevia After Installation");
            Analytics.InstallerFinished(FinishType, FinishTypeInfo);

            // using accepts a null TaskService and then disposes nothing. Launching through a null
            // service fails in LauchIxneviaAsViaTask, which leads to the direct process start.
            using (var ts = TryCreateTaskService())
            {
                string ixneviaProcess = k_IxneviaLauncher;
                string arguments = string.Empty;
                bool use_task = true;

                if (i_Silent)
                {
                    if (!IsdotNetSetup)
                    {
                        ixneviaProcess = k_IxneviaExecutable;
                        arguments = k_IxneviaSilentCommandLineArgument;
                    }
                    else
                    {
                        arguments = "-silent  -ixneviasilent -frominstaller";
                    }
                }

                if (!i_Silent || !m_NoAutoLaunch)
                {
                    // For this one partner id in a silent run, the scheduler is skipped and the
                    // client always starts as a direct child process.
                    if (i_Silent && PartnerID == (int)ePartnerID.TeamSpeak)
                    {
                        use_task = false;
                        LauchIxneviaAsNewProcess(arguments);
                    }
                    else
                        if (!LauchIxneviaAsViaTask(ts, "RunOW", ixneviaProcess, arguments))
                        {
                            use_task = false;
                            LauchIxneviaAsNewProcess(arguments);
                        }
                }

                // After ShuttingDown is raised it waits 3 seconds, removes the RunOW task if one
                // was used, and exits the WinForms application.
                new AsyncAction(delegate
                {
                    ShuttingDown(this, EventArgs.Empty);
                    Thread.Sleep(3000);
                    try
                    {
                        if ((!i_Silent || !m_NoAutoLaunch) && use_task)
                        {
                            // A null service makes this line throw, and the empty catch below
                            // swallows it, so the exit still happens.
                            using (var ts2 = TryCreateTaskService())
                                ts2.RootFolder.DeleteTask("RunOW");
                        }
                    }
                    catch { }

                    if (OfflineInstaller)
                    {
                        // For an offline run, exit waits for m_SyncObject, which InstallOffLine
                        // holds while its callback runs.
                        lock (m_SyncObject)
                        {
                            System.Windows.Forms.Application.Exit();
                        }
                    }
                    else
                    {
                        System.Windows.Forms.Application.Exit();
                    }

                }).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// The Task Scheduler, or null where it cannot be had; launching through a null one fails
        /// in LauchIxneviaAsViaTask's catch and falls back to a plain process start. Off Windows
        /// the library is not touched at all: its half-built instance would fail again when
        /// finalized.
        /// </summary>
        private static TaskService TryCreateTaskService()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return null;
            }
            try
            {
                return new TaskService();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Task Scheduler unavailable.", ex);
                return null;
            }
        }

        /// <summary>
        /// Registers a task named taskName with a TimeTrigger and runs it at once. Any failure, a
        /// null service included, returns false so the caller can fall back to a direct start.
        /// LaunchIxneviaAndCloseInstallerAsync deletes the task after its delay.
        /// </summary>
        private bool LauchIxneviaAsViaTask(Microsoft.Win32.TaskScheduler.TaskService ts, string taskName, string ixneviaProcess, string arguments)
        {
            try
            {
                // Executable and working directory both come from m_IxneviaTargetDir, so the
                // target path must be final before launching.
                var repeat_task = ts.AddTask(taskName, new TimeTrigger(), new ExecAction(System.IO.Path.Combine(m_IxneviaTargetDir, ixneviaProcess), arguments, m_IxneviaTargetDir));
                repeat_task.Run();
                return true;
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Launch Ixnevia from task error.", ex);
                return false;
            }
        }

        /// <summary>
        /// Always starts Ixnevia.exe, even when a launcher was chosen, and the arguments passed in
        /// are used unchanged.
        /// </summary>
        private bool LauchIxneviaAsNewProcess(string arguments)
        {
            try
            {
                // The working directory is the install folder, like the scheduled task's, so the
                // client finds its files through relative paths either way.
                var startInfo = new ProcessStartInfo()
                {
                    WorkingDirectory = m_IxneviaTargetDir,
                    FileName = System.IO.Path.Combine(m_IxneviaTargetDir, k_IxneviaExecutable),
                    Arguments = arguments
                };

                IxneVia.Client.CommonUtils.ProcessHelper.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Launch Ixnevia new process.", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs ndp48-web.exe from ProgramData\Ixnevia\Setup and waits for it with no timeout. A
        /// silent run passes "/norestart /q ", an interactive one "/norestart ". Exit codes 0, 1641
        /// and 3010 count as success; every code is reported to analytics. Any exception, such as a
        /// missing file, is logged and gives false.
        /// </summary>
        internal bool LaunchDotNetInstallation()
        {
            bool success = false;
            try
            {
                StringBuilder argBuilder = new StringBuilder();
                argBuilder.Append("/norestart ");
                if (IsSilentInstall)
                {
                    argBuilder.Append("/q ");
                }

                var startInfo = new ProcessStartInfo(Path.Combine(IxneviaProgramsDataSetupFolder, k_dotNet48WebInstaller))
                {
                    Arguments = argBuilder.ToString()
                };
                s_Logger.LogInfo($"Running .net installtion: {startInfo.FileName}, args: {startInfo.Arguments}");

                var ps = IxneVia.Client.CommonUtils.ProcessHelper.Start(startInfo);
                ps.WaitForExit();
                success = (ps.ExitCode == 0 || ps.ExitCode == 1641 || ps.ExitCode == 3010);
                // The static flag turns true only when the installer succeeded and the registry
                // now reports release 528040 or higher.
                DotNET45instlled = success && Get48FromRegistry();

                s_Logger.LogInfo($".net installer exit code: {ps.ExitCode}");
                switch (ps.ExitCode)
                {
                    case 0:  // pass
                        // 0 reports success with false; 1641 and 3010 report success with true.
                        Analytics.Net45InstalledSuccessfully(false);
                        break;
                    case 1602:
                        Analytics.DotNetInstallFailed(ps.ExitCode.ToString() + " - User declined");
                        break;

                    case 1603:
                        Analytics.DotNetInstallFailed(ps.ExitCode.ToString() + " - Fatal error");
                        break;

                    case 1641:
                    case 3010:
                        Analytics.Net45InstalledSuccessfully(true);
                        break;

                    case 5100:
                        Analytics.DotNetInstallFailed(ps.ExitCode.ToString() + " - Computer does not meet requirements");
                        break;

                    default:
                        Analytics.DotNetInstallFailed(ps.ExitCode.ToString() + " - Unknown error");
                        break;
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Error while running .net installation");
            }

            return success;
        }

        /// <summary>
        /// An offline run under the SYSTEM account points the desktop icon at the copied non-admin
        /// installer with -completeofflineinstallation. Every other run points it at the launcher.
        /// </summary>
        internal void SetDesktopShortcut()
        {
            if (OfflineInstaller && _options.RunAsSystemAccount)
            {
                CreateCompleteOfflineInstallationDesktopIconShortcut();
            }
            else
            {
                createDesktopIconShortcut();
            }

            Thread.Sleep(250);
            // After a 250 ms pause it sends the shell a change notification with fixed event and
            // flag values.
            SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
        }

        internal void DeletePreviouslyInstalledDesktopIcon()
        {
            // With no previous partner name it removes the common desktop's Ixnevia.lnk.
            var iconName = !string.IsNullOrEmpty(s_PreviousPartnerName)  ? s_PreviousPartnerName : k_Ixnevia;

            DeleteDesktopShortcut(iconName);
        }

        /// <summary>
        /// Writes or removes the value "Ixnevia" under
        /// HKCU\Software\Microsoft\Windows\CurrentVersion\Run. Under the SYSTEM account it does
        /// nothing, since HKCU would be the SYSTEM profile's hive. A missing Run key makes
        /// runOnStartupKey null, and the caller in initAfterSuccessfullInstallation catches the
        /// exception.
        /// </summary>
        internal void RegisterIxneviaOnStartup(bool i_LoadOWOnStartup)
        {
            if (_options.RunAsSystemAccount)
            {
                Logger.LogWarning("Not creating RunOnStartup registry key because we are running as the SYSTEM account.");
                Logger.LogWarning("This will be fixed when the user logs in to his account");

                return;
            }

            using (RegistryKey runOnStartupKey = Registry.CurrentUser.OpenSubKey(kRunKey, true))
            {
            // The launcher-based build is registered with -ixneviasilent, the plain executable
            // with -silent. This is the same split used when launching after install.
            if (i_LoadOWOnStartup)
            {
                if (IsdotNetSetup)
                {  
                    // For example "C:\Program Files (x86)\Ixnevia\IxneviaLauncher.exe
                    // -ixneviasilent". The path is written without quotes.
                    runOnStartupKey.SetValue(k_Ixnevia, System.IO.Path.Combine(m_IxneviaTargetDir, k_IxneviaLauncher) + " -ixneviasilent");
                }
                else
                {
                    runOnStartupKey.SetValue(k_Ixnevia, System.IO.Path.Combine(m_IxneviaTargetDir, k_IxneviaExecutable) + " -silent");
                }
            }
            else
            {
                try
                {
                    // DeleteValue throws when the value does not exist; the catch logs that and
                    // goes on.
                    runOnStartupKey.DeleteValue(k_Ixnevia);
                }
                catch(Exception exception)
                {
                    CatchException("Unable to delete ixnevia load on startup registry key", exception);
                }
            }
        }
        }

        /// <summary>
        /// Deletes "&lt;name&gt;.lnk" from the all-users desktop. File.Delete does nothing for a
        /// missing file, so only access or path errors reach the catch.
        /// </summary>
        internal void DeleteDesktopShortcut(string i_PartnerName)
        {
            try
            {
                File.Delete(Path.Combine(CommonDesktopFolder, i_PartnerName + ".lnk"));
            }
            catch (Exception exception)
            {
                CatchException("Unable to delete previous ixnevia desktop shortcut", exception);
            }
        }

        /// <summary>
        /// Builds a comma-separated list from HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP. A
        /// "v..." key with an Install value gives its version, and a key without one is expanded
        /// into its subkeys. For example, v3.5 with Install=1 and SP=1 plus v4 with a Full subkey
        /// at SP 0 give "3.5 SP1, 4 Full SP0". The final ", " is removed.
        /// </summary>
        public static string AvailableDotNetVersionsInstalled()
        {
            var stringBuilder = new StringBuilder(100);
            var subKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP").GetSubKeyNames();
            for (var i = 0; i < subKeys.Length; i++)
            {
                if (subKeys[i].StartsWith("v"))
                {
                    using var baseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + subKeys[i]);
                    if (baseKey != null)
                    {
                        var installedValue = baseKey.GetValue("Install");
                        if (installedValue != null)
                        {
                            // Substring(1) drops the leading "v" from the key name, so "v3.5" is
                            // reported as "3.5".
                            var parseVersion = parseNetVersionRegisteryFolder(baseKey, subKeys[i].Substring(1, subKeys[i].Length - 1));
                            stringBuilder.Append(parseVersion);
                            stringBuilder.Append(", ");
                        }
                        else
                        {
                            var subKeys2 = baseKey.GetSubKeyNames();
                            for (var j = 0; j < subKeys2.Length; j++)
                            {
                                using var baseKey2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + subKeys[i] + "\\" + subKeys2[j]);
                                if (baseKey2 != null)
                                {
                                    // A subkey whose Install value is not "1" gives an empty
                                    // entry, but its ", " separator is still appended.
                                    var parseVersion = parseNetVersionRegisteryFolder(baseKey2, subKeys[i].Substring(1, subKeys[i].Length - 1) + " " + subKeys2[j]);
                                    stringBuilder.Append(parseVersion);
                                    stringBuilder.Append(", ");
                                }
                            }
                        }
                    }
                }
            }
            if (stringBuilder.Length > 2)
            {
                stringBuilder.Length = stringBuilder.Length - 2;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// True only when the v3.5 key exists and its Install and SP values both read as the string
        /// "1".
        /// </summary>
        public static bool IsDotNetVersionStandsForPrerequisite35()
        {
            bool result = false;
            var baseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5");
            if (baseKey != null && Convert.ToString(baseKey.GetValue("Install")) == "1" && Convert.ToString(baseKey.GetValue("SP")) == "1")
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The launcher build checks for 4.8 and also stores the result in the static flag; the
        /// plain build checks for 3.5. An exception in the 3.5 check counts as present, so the .NET
        /// step is not offered.
        /// </summary>
        public bool IsDotNetVersionStandsForPrerequisite()
        {
            try
            {
                if (!IsdotNetSetup)
                {
                    return IsDotNetVersionStandsForPrerequisite35();
                }
                DotNET45instlled = Get48FromRegistry();
                return DotNET45instlled;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Rewrites FirstRun.xml on a worker thread from the current bundled-app list without
        /// unpacking any .opk files again.
        /// </summary>
        public void ReGenerateFirstRunXmlAsync()
        {
            new AsyncAction(() =>
            {
                try
                {
                    GenerateFirstRunXml(false);
                }
                catch(Exception ex)
                {
                    s_Logger.LogErrorEx("unexpected error while generating FirstRun.xml", ex);
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Reads the Release DWORD of the v4\Full key and requires 528040 or more. For example,
        /// 528040 returns true and is logged as "4.8 or later"; 400000 returns false and is logged
        /// as "4.6 or later". A missing key or value, or any read error, returns false.
        /// </summary>
        private static bool Get48FromRegistry()
        {
            try
            {
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    if (ndpKey != null && ndpKey.GetValue("Release") != null)
                    {
                        int releaseKey = (int)ndpKey.GetValue("Release");
                        s_Logger.LogInfo(".Net vrsion Version: " + String.Format("{0} (release {1})", GetDotNetVersionString(releaseKey), releaseKey));
                        return releaseKey >= 528040;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.HandleCatch(ex, "Failed to retrieve .NET version");

                return false;
            }
        }

        /// <summary>
        /// The thresholds are tested from highest to lowest and the first match wins. Values below
        /// 378389 give an empty string.
        /// </summary>
        private static string GetDotNetVersionString(int releaseKey)
        {
            if (releaseKey >= 528040)
                return "4.8 or later";
            if (releaseKey >= 393295)
                return "4.6 or later";
            if (releaseKey >= 393295)
                return "4.6 or later";
            if (releaseKey >= 379893)
                return "4.5.2 or later";
            if (releaseKey >= 378675)
                return "4.5.1 or later";
            if (releaseKey >= 378389)
                return "4.5 or later";
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "";
        }

        /// <summary>
        /// Returns true when the folder's ACL can be read. Only UnauthorizedAccessException gives
        /// false; other exceptions, such as one for a missing folder, reach the caller.
        /// </summary>
        public static bool HasWriteAccessToFolder(string folderPath)
        {
            try
            {
                // Attempt to get a list of security permissions from the folder. 
                // This will raise an exception if the path is read only or do not have access to view the permissions. 
                System.IO.Directory.GetAccessControl(folderPath);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

		/// <summary>
		/// Gathers everything FirstRun.xml needs from the install-info reply, tagged data and
		/// GlobalParamters. Its AppsToInstall starts empty and installBundledApps fills it.
		/// </summary>
		private IxneVia.Client.CommonUtils.FirstRun.FirstRunData GenerateFirstRunData()
		{
			var firstRunData = new IxneVia.Client.CommonUtils.FirstRun.FirstRunData()
			{
				Ftue = m_Ftue,
				GaId = m_GaId,
				PartnerId = PartnerID,
				Language = Language ?? kDefaultLanguage,
				NoAds = _options.TaggedData.NoAds,
				SkinId = m_DefualtSkinId,
				Experiments = GlobalParamters.Experiments,
                UserConsentTime = GlobalParamters.UserConsentTime,
                CmpString = GlobalParamters.CmpString,
                CampaignToken = _options.TaggedData.RafToken,
                CRIApps = RecommendedAppsToInstall,
                AppChannel = _options.TaggedData.AppChannel
			};
            firstRunData.UrlParams = _options.TaggedData.UrlParams;
			// An interactive run overwrites the language with the UI culture's two-letter code.
			// With Language "pt-BR", a silent run writes "pt-BR" and an interactive run under
			// pt-BR writes "pt".
			if (!IsSilentInstall)
			{
				firstRunData.Language = CurrentCultureInfo.TwoLetterISOLanguageName;
			}			

			return firstRunData;
        }
        /// <summary>
        /// Runs the post-install steps on a worker thread. Anything that escapes them is logged,
        /// and the state then stays at PostInstallation.
        /// </summary>
        private void PerformPostInstallationAsync()
        {
            new AsyncAction(() =>
            {
                try
                {
                    initAfterSuccessfullInstallation();
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("unexpected error during post installation", ex);
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// The order matters: the HKCU key is created before the partner values are written into
        /// it, and FirstRun.xml unpacks the apps before the app shortcuts read their OpkPath. Only
        /// when every step returns does the state move to UpdateDefaultExtensions. The offline
        /// route passes false because it already ran installBundledApps.
        /// </summary>
        private void initAfterSuccessfullInstallation(bool shouldInstallPreBundledApps = true)
        {
            try
            {
                // WritePartnerInformationToRegistry opens HKCU\Software\Ixnevia\Ixnevia without
                // creating it and does nothing when it is missing, so the key has to exist first.
                initIxneviaRegistryKey();
                WritePartnerInformationToRegistry();

                try
                {
                    if (Options.AllowOSInsider)
                    {
                        // Built with the default constructor; whether AllowInsider persists
                        // depends on IxneviaInfo.
                        var owInfo = new IxneviaInfo();
                        owInfo.AllowInsider = true;
                    }
                }
                catch(Exception ex)
                {
                    s_Logger.LogErrorEx("Allow insider error", ex);
                }

                try
                {
                    RegisterIxneviaOnStartup(GlobalParamters.LaunchOnWindowsStarts);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("failed to register on startup", ex);
                }
                // When the user declined the desktop icon, an icon left by an earlier installation
                // is removed instead.
                if (GlobalParamters.CreateIxneviaDesktopShortcut)
                {
                    SetDesktopShortcut();
                }
                else
                {
                    DeletePreviouslyInstalledDesktopIcon();
                }

                if (shouldInstallPreBundledApps)
                {
                    GenerateFirstRunXml(true);
                    SetSelectedAppShortcuts(m_BundledAppsList);
                    SetRecommendedAppsShortcuts();
                }

                setProgramFilesShortcut();
                Analytics.InstalledSuccessfully();

                InstallerState = GarleTro.Enums.eInstallerState.UpdateDefaultExtensions;
            }
            catch (Exception ex)
            {
                Logger.HandleCatch(ex, "initAfterSuccessfullInstallation error");
            }
        }

        /// <summary>
        /// BundledAppsData is indexed by each recommended id. A missing id throws, and the catch
        /// then skips the remaining apps.
        /// </summary>
        private void SetRecommendedAppsShortcuts()
        {
            try
            {
                RecommendedAppsToInstall.ForEach(app => CreateAppShortcuts(BundledAppsData[app]));
            }
            catch (Exception ex)
            {
                Logger.HandleCatch(ex, "SetRecommendedAppsShortcuts error");
            }
        }		

        /// <summary>
        /// Passes the current bundled-app list and freshly built first-run data. With
        /// performUnpacking false the apps are only listed, not extracted.
        /// </summary>
        private void GenerateFirstRunXml(bool performUnpacking)
        {
            installBundledApps(m_BundledAppsList, GenerateFirstRunData(), performUnpacking);
        }

        /// <summary>
        /// Forwards the helper's progress to FileDownloadProgressChanged and starts it. If starting
        /// throws, the state goes straight to InstalledSuccessfully, so a silent run still launches
        /// the client.
        /// </summary>
        private void UpdateDefaultExtensionsAsync()
        {
            new AsyncAction(() =>
            {
                try
                {
                    Thread.Sleep(100); //to visualy see the downloading process
                    m_DefaultExtensionDownloadHelper.FileDownloadProgressChanged += (s, e) =>
                    {
                        onFileDownloadProgressChanged(e);
                    };
                    m_DefaultExtensionDownloadHelper.Begin();
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("unexpected error during update default extension", ex);
                    InstallerState = eInstallerState.InstalledSuccessfully;
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Only for a tagged selected app. The extension id is matched against UID ignoring case, a
        /// built-in folder is used when the app has no OpkPath, and its shortcuts are created. The
        /// parameter shares the field's name and hides it.
        /// </summary>
        private void SetSelectedAppShortcuts(List<BundledApp> m_BundledAppsList)
        {
            if (!_options.TaggedData.SelectedApp)
            {
                return;
            }

            var selectedExtId = _options.TaggedData.ExtensionId;
            if (string.IsNullOrEmpty(selectedExtId))
            {
                //invalid tag value
                return;
            }

            var selectedApp = m_BundledAppsList.Find(x => x.UID.Equals(selectedExtId, StringComparison.InvariantCultureIgnoreCase));
            if (selectedApp == null)
            {
                Logger.LogWarning("couldn't find the selected app on disk - not creating desktop/start menu shortcut");
                return;
            }

            SetBuiltInAppExtensionPath(selectedApp);

            CreateAppShortcuts(selectedApp);
        }

        /// <summary>
        /// Always tries the start menu shortcut, and the desktop one only when
        /// CreateAppDesktopShortcut is set. Each is in its own try, so a failed start menu shortcut
        /// still lets the desktop one be made.
        /// </summary>
        private void CreateAppShortcuts(BundledApp app)
        {
            //start menu
            try
            {
                AppShortcutHelper.CreateShortcutForAppByFolderPath(app.OpkPath,
                                                               IxneviaInfo.IxneviaStartMenuFolder,
                                                               m_IxneviaTargetDir);
            }
            catch (Exception ex)
            {
                Logger.LogWarningEx("failed to create startmenu shortcut", ex);
            }

            //desktop
            if (!GlobalParamters.CreateAppDesktopShortcut)
            {
                return;
            }

            try
            {
                AppShortcutHelper.CreateShortcutForAppByFolderPath(app.OpkPath,
                                                               CurrentUserUtils.GetFolderPath(Environment.SpecialFolder.Desktop),
                                                               m_IxneviaTargetDir,
                                                               true);
            }
            catch (Exception ex)
            {
                Logger.LogWarningEx("failed to create desktop shortcut", ex);
            }
        }

        /// <summary>
        /// Fills an empty OpkPath with a built-in extension folder from the installed version
        /// folders. For UID "abc" and version folders "1.2" and "1.1", it checks
        /// "&lt;target&gt;\1.2\Resources\builtin_extensions\abc" and then the 1.1 one, and takes
        /// the first that exists. An app that already has a path, or no match, is left as it is.
        /// </summary>
        private void SetBuiltInAppExtensionPath(BundledApp app)
        {
            try
            {
                //installation path included

                if (app.OpkPath != null && app.OpkPath.Length > 0)
                {
                    return;
                }

                //for first time installation

                if (!new DirectoryInfo(m_IxneviaTargetDir).Exists)
                {
                    return;
                }

                var versionFolders = VersionUtil.GetOrderedVersionsFolders(m_IxneviaTargetDir, true);
                //reverse order
                if (versionFolders.Length == 0)
                {
                    return;
                }

                string versionBuiltInAppsPath = null;
                bool builtInExtFound = false;
                foreach (var versionFolder in versionFolders)
                {
                    versionBuiltInAppsPath = Path.Combine(Path.Combine(m_IxneviaTargetDir, versionFolder),
                        Path.Combine(@"Resources\builtin_extensions\", app.UID));

                    if (Directory.Exists(versionBuiltInAppsPath))
                    {
                        builtInExtFound = true;
                        break;
                    }
                }

                if (!builtInExtFound)
                {
                    return;
                }

                app.OpkPath = versionBuiltInAppsPath;

                s_Logger.LogInfo("setting built-in app extension folder: {0}", versionBuiltInAppsPath);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("error while handling built-in app desktop shortcut", ex);
            }
        }

        /// <summary>
        /// Returns "&lt;target&gt;\&lt;SetupVersion&gt;" when that folder exists. Otherwise, or on
        /// any exception such as a null SetupVersion, it returns an empty string.
        /// </summary>
        public string GetInstalledVersionPath()
        {
            try
            {
                var result = Path.Combine(m_IxneviaTargetDir, SetupVersion);
                if (Directory.Exists(result))
                {
                    return result;
                }

                return string.Empty;
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writing the Partner ID to both Current User and Local Machine registry keys
        /// </summary>
        public static void WritePartnerInformationToRegistry(bool localMachineOnly = false, int? partnerId = null, string cultureName = null)
        {
            if (!localMachineOnly)
            {
                // Opened writable and not created. A missing key gives null, and
                // writePartnerNameAndIDToRegistry then writes nothing.
                using (var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\" + k_Ixnevia + @"\" + k_Ixnevia + @"\", true))
                {
                    writePartnerNameAndIDToRegistry(regKey, partnerId, cultureName);
                }
            }

            // The HKLM key is written in every case. The SYSTEM-account route passes
            // localMachineOnly because it has no user hive to write to.
            using (var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + k_Ixnevia + @"\", true))
            {
                writePartnerNameAndIDToRegistry(regKey, partnerId, cultureName);
            }
        }

        /// <summary>
        /// Adds an entry with only a UID and FailedDownload set, so FirstRun.xml lists the app as
        /// failed.
        /// </summary>
        public void AddFailedBundledApp(string extensionId)
        {
            if (m_BundledAppsList == null)
            {
                m_BundledAppsList = new List<BundledApp>();
            }
            m_BundledAppsList.Add(new BundledApp()
            {
                FailedDownload = true,
                UID = extensionId
            });
        }

        #region Static Methods
        /// <summary>
        /// When empty, DeletePreviouslyInstalledDesktopIcon falls back to the Ixnevia name,
        /// setProgramFilesShortcut skips the old-folder removal, and DeleteDesktopShortcut targets
        /// ".lnk".
        /// </summary>
        static string s_PreviousPartnerName = String.Empty;

		/// <summary>
		/// Every app is added to AppsToInstall, failed or not. OpkPath is the unpack folder and the
		/// archive is that path plus ".opk": "C:\T\abc" is unpacked from "C:\T\abc.opk" into
		/// "C:\T\abc". A missing archive or failed unpack marks the app failed and clears its
		/// OpkPath on the shared object, which later shortcut code sees. The file is written even
		/// for an empty list, but an exception skips the write.
		/// </summary>
		private static void installBundledApps(List<BundledApp> bundledApps, IxneVia.Client.CommonUtils.FirstRun.FirstRunData firstRunData, bool performUnpacking = true)
		{
			try
			{
				foreach(BundledApp app in bundledApps)
				{
					firstRunData.AppsToInstall.Add(app);
					if(!string.IsNullOrEmpty(app.OpkPath))
					{
                        string opkFilePath = app.OpkPath;
						if(!opkFilePath.EndsWith(".opk"))
                        {
                            opkFilePath += ".opk";
                        }

                        if(performUnpacking)
						{
							if(!File.Exists(opkFilePath) || !FilesHelper.UnpackZip(opkFilePath, app.OpkPath))
							{
								app.FailedDownload = true;
								app.OpkPath = null;
							}
						}
					}
				}

				WriteFirstRunData(firstRunData);
			}
			catch(Exception ex)
			{
				Logger.HandleCatch(ex, "Failed installing bundled apps");
			}
		}

		/// <summary>
		/// FileMode.Create replaces an existing FirstRun.xml in local app data. Errors are logged,
		/// not thrown.
		/// </summary>
		private static void WriteFirstRunData(IxneVia.Client.CommonUtils.FirstRun.FirstRunData firstRunData)
		{
			try
			{
				var xmlSerializer = new XmlSerializer(typeof(IxneVia.Client.CommonUtils.FirstRun.FirstRunData));
				using(Stream fileWriteStream = new FileStream(Path.Combine(IxneviaTempFilename.IxneviaLocalAppData, k_IxneviaFirstRun), FileMode.Create))
				{
					xmlSerializer.Serialize(fileWriteStream, firstRunData);
				}

			}
			catch(Exception ex)
			{
				Logger.HandleCatch(ex, "Failed to write First Run data");
			}
        }
        #endregion

        /// <summary>
        /// Runs just before downloadBundledApps in the state switch, so a recommended extension is
        /// counted and downloaded along with the other bundled apps. It does nothing when the
        /// server sent no recommendation.
        /// </summary>
        private void HandleCriInstallExtensions()
        {
            if (ContentRecommendation == null)
            {
                return;
            }

            if (BundledAppsData == null)
            {
                BundledAppsData = new Dictionary<string, BundledApp>();
            }

            if (RecommendedAppsToInstall.Contains(ContentRecommendation.ExtensionId))
            {
                BundledAppsData.Add(ContentRecommendation.ExtensionId, new BundledApp()
                {
                    UID = ContentRecommendation.ExtensionId,
                    URL = ContentRecommendation.DownloadUrl,
                    BuiltIn = ContentRecommendation.BuiltIn
                });
            };
        }

		/// <summary>
		/// Tries the offline setup first. Otherwise it starts the online fetch and sets FinishType
		/// to CancelAfterStartDownload, so an exit from this point is reported as a cancel with
		/// download figures.
		/// </summary>
		public void InitializeInstaller(InstallIxneviaSetupCallback i_Callback = null)
		{
			if(InstallOffLine(i_Callback))
			{
				// The offline run reports through i_Callback and does not use the download states.
				return;				
			}
			OfflineInstaller = false;
			getSetupAndGamesListUrlsAsync();
			FinishType = eInstallerFinishTypes.CancelAfterStartDownload;
		}

		#endregion
		
		#region Self Explanatory Methods

		private void launchSetup(string i_SetupInstallArgs, string i_SetupPath, out Process i_SetupProcess)
		{
			i_SetupProcess = null;
			try
			{
                // The final command line ends with " -ignoredotnet", giving two spaces after the
                // space tryInstallIxnevia already left.
                StringBuilder argsBuilder = new StringBuilder(i_SetupInstallArgs);
                argsBuilder.Append(String.Format(" {0}", k_IxneviaSetupIgnoreDotnet));
                // With no explicit path, the saved copy under ProgramData runs.
                var startInfo = new ProcessStartInfo(string.IsNullOrEmpty(i_SetupPath) ? SetupSavedLocation : i_SetupPath, argsBuilder.ToString());

				LogInfo("Ixnevia Installer - Start setup arguments: " + argsBuilder?.ToString());
				i_SetupProcess = IxneVia.Client.CommonUtils.ProcessHelper.Start(startInfo);
			}
			catch(Exception ex)			
			{
				CatchException("Unable to launch Setup", ex);
			}
		}

		private void launchMSI(string i_MsiInstallArgs, out Process i_MSIProcess)
		{
			i_MSIProcess = null;
			try
			{    
				ProcessStartInfo startInfo = new ProcessStartInfo("msiexec", i_MsiInstallArgs);
                LogInfo("Ixnevia Installer - MSIEXEC arguments: " + i_MsiInstallArgs);
                i_MSIProcess = IxneVia.Client.CommonUtils.ProcessHelper.Start(startInfo);
            }
			catch(Exception ex)			
			{
				CatchException("Unable to launch msi", ex);
			}
		}
		#endregion

		#region OW states
        /// <summary>
        /// Name of the HKLM RunOnce value that starts the copied installer with
        /// -completeofflineinstallation.
        /// </summary>
        private const string kRegKeyCompleteOfflineInstallation = "IxneviaCompleteOfflineInstallation";
        private const string kRunOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
        /// <summary>
        /// Per-user Run key, opened under HKCU for the client's startup value.
        /// </summary>
        private const string kRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string kInstallerDirectory = "installer";
        /// <summary>
        /// File name of the non-admin installer. CompleteOfflineInstallation compares its own file
        /// name with it to choose between launching and resetting shortcuts.
        /// </summary>
        private const string kGarleTroNonAdmin = "GarleTroNonAdmin.exe";
        private const string kFirstRunFile = "FirstRun.xml";
        private const string kOPKFilesPattern = "*.opk";
		
		//SetUps	
        public GarleTro.DownloadHelpers.DownloadHelper SetupDownloadHelper
        {
            get { return m_setupDownloadHelper; }
        }

        /// <summary>
        /// Progress from the setup and game-list helpers arrives through
        /// handleFileDownloadProgressChanged; the default-extension helper forwards its progress
        /// directly.
        /// </summary>
        public event EventHandler<FileDownloadProgressEventArgs> FileDownloadProgressChanged;

        private void onFileDownloadProgressChanged(FileDownloadProgressEventArgs i_FileDownloadProgressEventArgs)
        {
            if (FileDownloadProgressChanged != null)
            {
                FileDownloadProgressChanged(this, i_FileDownloadProgressEventArgs);
            }
        }

        /// <summary>
        /// The callback is stored before the state changes, because the DownloadingSetup action
        /// starts the chain that installIxnevia later hands this callback to.
        /// </summary>
        public void StartInstallationProcess(InstallIxneviaSetupCallback i_Callback)
        {
            m_instllationResultCallback = i_Callback;

            InstallerState = eInstallerState.DownloadingSetup;
        }


        public void SetInstallationResultCallback(InstallIxneviaSetupCallback i_Callback)
        {
            m_instllationResultCallback = i_Callback;
        }

        /// <summary>
        /// An error download state sets ErrorState on the field only, with no state event and no
        /// state action. Listeners learn of it from the forwarded progress event.
        /// </summary>
        private void handleFileDownloadProgressChanged(object sender, FileDownloadProgressEventArgs e)
        {
            if (e.DownloadState == eDownloadState.ErrorDiskSpace ||
                e.DownloadState == eDownloadState.ErrorDownloading ||
                e.DownloadState == eDownloadState.ErrorExtracting||
				e.DownloadState == eDownloadState.ErrorCheckSum)
            {
                m_InstallerState = eInstallerState.ErrorState;
            }

            onFileDownloadProgressChanged(e);
        }

        /// <summary>
        /// The optional local app data cleanup runs first. Then the temp version folder is created,
        /// the progress handler attached, and the .7z download started.
        /// </summary>
        private void downloadSetup()
        {
            if (GlobalParamters.CleanPreviousSettings)
            {
                cleanIxneviaLocalAppData();
            }

			var folderPath = Path.GetDirectoryName(Setup7ZipTempLocation);
			if(!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

            m_setupDownloadHelper.FileDownloadProgressChanged += handleFileDownloadProgressChanged;
            m_setupDownloadHelper.BeginDownload(new Uri(SetupUrl), Setup7ZipTempLocation);
        }
		
		/// <summary>
		/// The file name comes from the URL path: ".../lists/games.xml.gz" is saved as "&lt;local
		/// app data&gt;\games.xml.gz". ExtractGzippedGameList rebuilds the same path from
		/// GameListGzipUrl.
		/// </summary>
		private void downloadGamelist()
        {
			Analytics.DownloadingGameList(GameListGzipUrl);

            Uri gamelistUri = new Uri(GameListGzipUrl);
            m_gameslistDownloadHelper.FileDownloadProgressChanged += handleFileDownloadProgressChanged;
            m_gameslistDownloadHelper.BeginDownload(gamelistUri, Path.Combine(IxneviaTempFilename.IxneviaLocalAppData, Path.GetFileName(gamelistUri.AbsolutePath)));
        }

        /// <summary>
        /// Returns true only when at least one app must be downloaded; false makes the setter jump
        /// to the helper's NextState. Built-in apps and apps without a URL go straight into the
        /// list. Every other app gets a temp name, used as OpkPath without extension, while the
        /// file is downloaded to that name plus ".opk".
        /// </summary>
        private bool downloadBundledApps()
        {
            if (BundledAppsData == null || BundledAppsData.Count == 0)
            {
                return false;
            }

			Analytics.DownloadingBundledApps();

            int numberOfNonCriAppsToDownload = 0;
            foreach (var app in BundledAppsData)
            {
                if (string.IsNullOrEmpty(app.Value.URL) || app.Value.BuiltIn)
                {
                    continue;
                }
                numberOfNonCriAppsToDownload++;
            }

            // The helper is told how many downloads to expect before any starts. With one built-in
            // app, one without a URL and one with a URL, the count is 1 and the list holds all
            // three.
            m_bundledAppsDownloadHelper.SetFileCount(numberOfNonCriAppsToDownload);
            m_BundledAppsList.Clear();
            foreach (var app in BundledAppsData)
            {
                var currentApp = app.Value;
                if (string.IsNullOrEmpty(currentApp.URL) || currentApp.BuiltIn)
                {
                    m_BundledAppsList.Add(currentApp);
                    continue;
                }

                var appUri = new Uri(currentApp.URL);
                string newFileName;
                if (!IxneviaTempFilename.GenerateIxneviaTempFilename(out newFileName))
                {
                    s_Logger.LogError("Failed to gen temp filename for {0}", currentApp.UID);
                    continue;
                }
                
                currentApp.OpkPath = newFileName;
                m_bundledAppsDownloadHelper.BeginDownload(appUri, newFileName + ".opk");
                m_BundledAppsList.Add(currentApp);
            }

            return numberOfNonCriAppsToDownload > 0;
        }

        /// <summary>
        /// Returns when no game list URL was received. The output name drops ".gz", so
        /// "games.xml.gz" becomes "games.xml". Up to five attempts run 500 ms apart and only the
        /// last failure is logged. The archive is deleted after a successful extraction.
        /// </summary>
        private void ExtractGzippedGameList()
        {
            if (string.IsNullOrEmpty(GameListGzipUrl))
            {
                return;
            }

            var gzipPath = Path.Combine(IxneviaTempFilename.IxneviaLocalAppData, Path.GetFileName(new Uri(GameListGzipUrl).AbsolutePath));
            var outputPath = gzipPath.Replace(".gz", "");
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    // The old output must go first because FileMode.CreateNew throws when the file
                    // already exists.
                    File.Delete(outputPath);

                    using (FileStream fromStream = File.Open(gzipPath, FileMode.Open))
                    using (GZipStream toStream = new GZipStream(fromStream, CompressionMode.Decompress))
                    using (FileStream fileStream = new FileStream(outputPath, FileMode.CreateNew))
                    {
                        Utils.CopyStream(toStream, fileStream);
                    }

                    File.Delete(gzipPath);
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(500);
                    if (i == 4)
                    {
                        Logger.LogErrorEx("ExtractGzippedGameList", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Installs into the folder chosen in GlobalParamters, with the callback stored earlier.
        /// </summary>
        private void installIxnevia()
        {
            installIxneviaSetupAsync(GlobalParamters.TargetPath, m_instllationResultCallback);
        }

		/// <summary>
		/// Opens HKxx\Software\Ixnevia, or creates it when missing. Errors are logged and give
		/// null.
		/// </summary>
		private static RegistryKey SafeGetIxneviaRegistryKey(RegistryKey baseKey, bool writable = false)
        {
            try
            {
                RegistryKey key = baseKey.OpenSubKey(@"Software\" + k_Ixnevia + @"\", writable);
                if (key != null)
                {
                    return key;
                }

                // CreateSubKey returns a writable key whatever the writable argument was.
                key = baseKey.CreateSubKey(@"Software\" + k_Ixnevia + @"\");
                return key;
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed getting/creating registry key", ex);
			}

			return null;
		}
        #region Registry methods

        internal string m_CurrentlyInstalledVersion;

        /// <summary>
        /// Writes three values into the given key: the current date as an en-US short date with no
        /// time, PartnerID from the argument or the static, and Culture from the argument or the
        /// current culture's name. A null key writes nothing.
        /// </summary>
        static private void writePartnerNameAndIDToRegistry(RegistryKey regKey, int? partnerId, string cultureName)
        {
            if (regKey == null)
                return;

            LogInfo("Writing partner ID to registry ({0})", regKey);
            if (regKey != null)
            {
                try
                {
                    var culture = new System.Globalization.CultureInfo("en-US");
                    var date = DateTime.Now;
                    date = date.Date;
                    string partnerCreationDateString = date.ToString("d", culture);
                    regKey.SetValue(k_IxneviaPartnerCreationDateRegistryKeyName, partnerCreationDateString);

                    var pId = partnerId.HasValue ? partnerId.Value : PartnerID;
                    regKey.SetValue("PartnerID", pId);

                    var cName = !string.IsNullOrEmpty(cultureName) ? cultureName : string.Empty;
                    if (string.IsNullOrEmpty(cName))
                    {
                        // When no culture was set, en-US is assigned through the property, which
                        // also switches the thread's UI culture and loads that satellite.
                        if (CurrentCultureInfo == null)
                        {
                            CurrentCultureInfo = culture;
                        }
                        cName = CurrentCultureInfo.Name;
                    }
                    regKey.SetValue("Culture", cName);

                }
                catch (Exception exception)
                {
                    CatchException("Unable to set partner value in registry", exception);

					Logger.LogExceptionAsync(exception, "Unable to write partner id to registry", k_InstallerLoggerSubSystem, AssemblyVersion(), LoggerExtraInfo);
				}
            }
        }
        /// <summary>
        /// Writes the settings machine id to HKLM\Software\Ixnevia as MUID only when no MUID is
        /// there, so an existing id is kept. A null key throws and is logged like any other
        /// failure.
        /// </summary>
        private void WriteMachineUniqueIdToRegistry()
        {
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"Software\" + k_Ixnevia + @"\", true);
                if (regKey == null)
                {
                    regKey = SafeGetIxneviaRegistryKey(Registry.LocalMachine, true);
                }

                var muidObject = regKey.GetValue("MUID");
                if (muidObject == null)
                {
                    regKey.SetValue("MUID", SettingsCommon.Basic.MachineUID.Value);
                }
            }
            catch (Exception exception)
            {
                CatchException("Unable to set MUID value in local machine registry key", exception);
                Logger.LogExceptionAsync(exception, "Unable to write MUID to local machine registry", k_InstallerLoggerSubSystem, AssemblyVersion(), LoggerExtraInfo);
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }
        }

        /// <summary>
        /// Ensures HKCU\Software\Ixnevia\Ixnevia exists. The key CreateSubKey returns is not kept;
        /// later code opens it again.
        /// </summary>
        private static void initIxneviaRegistryKey()
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\" + k_Ixnevia + @"\" + k_Ixnevia + @"\", true))
            {
                try
                {
                    if (regKey == null)
                    {
                        Registry.CurrentUser.CreateSubKey(@"Software\" + k_Ixnevia + @"\" + k_Ixnevia + @"\");
                    }
                }
                catch (Exception exception)
                {
                    CatchException("Unable to set create Ixnevia Sub Key in registry: ", exception);

                    Logger.LogExceptionAsync(exception, "Unable to write partner id to registry", k_InstallerLoggerSubSystem, AssemblyVersion(), LoggerExtraInfo);
                }
            }
        }
        /// <summary>
        /// The first non-empty CurrentVersion read from HKLM is cached. A missing value is read
        /// again on each call.
        /// </summary>
        internal string CurrentlyInstalledVersion()
        {
            if (String.IsNullOrEmpty(m_CurrentlyInstalledVersion))
            {
                object versionObject = null;
                try
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\" + k_Ixnevia + @"\", false))
                    {
                        if (regKey != null)
                        {
                            versionObject = regKey.GetValue(k_IxneviaRegistryKeyCurrentVersionName);



                            if (versionObject != null)
                            {
                                m_CurrentlyInstalledVersion = versionObject.ToString();
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    CatchException("Unable to read currently installed version from the registry", exception);
                }
            }

            return m_CurrentlyInstalledVersion;
        }


        /// <summary>
        /// True when HKCU\Software\Ixnevia\Ixnevia holds a PartnerID value. A missing key throws on
        /// GetValue, and the catch leads to false.
        /// </summary>
        private bool previousPartnerIdExists()
        {
            bool result = false;
            object partnerValueObject = null;
            try
            {

                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\" + k_Ixnevia + @"\" + k_Ixnevia + @"\", false))
                {
                    partnerValueObject = regKey.GetValue("PartnerID");
                }
            }
            catch (Exception ex)
            {
                CatchException("Unable to read ixnevia partner ID from the registry", ex);
            }

            if (partnerValueObject != null)
            {
                result = true;
            }

            return result;
        }

        #endregion
        #region Installation methods


        /// <summary>
        /// Initialization counts as done once a setup URL is known. An interactive run then always
        /// moves to Initialized, while a silent run moves there only from FetchingSetupLink. The
        /// setter has no action for Initialized.
        /// </summary>
        public bool checkInstallerInitializationStatus()
        {
            bool initalized = !string.IsNullOrEmpty(SetupUrl);
            if (initalized)
            {
                if (!IsSilentInstall || InstallerState == eInstallerState.FetchingSetupLink)
                {
                    InstallerState = eInstallerState.Initialized;
                }
            }

            return initalized;
        }

        /// <summary>
        /// File.Delete ignores missing files. If the first delete throws, the second is skipped.
        /// </summary>
        private void deletePreviouslyDownloadedSetup()
        {
            try
            {
                File.Delete(Setup7ZipTempLocation);
                File.Delete(SetupTempLocation);
            }
            catch (Exception exception)
            {
                CatchException("Unable to delete previously downloaded installer: " + Setup7ZipTempLocation + ", " + SetupTempLocation, exception);
            }
        }

        private bool isIxneviaRunning(out Process o_IxneviaProcess)
        {
            o_IxneviaProcess = null;
            var processArray = Process.GetProcessesByName(k_Ixnevia);
            if (processArray.Length > 0)
            {
                o_IxneviaProcess = processArray[0];
            }

            return processArray.Length > 0;
        }

        /// <summary>
        /// Checks both the client ("Ixnevia") and the store ("IxneviaStore") and returns true if
        /// either runs. Each out parameter holds the first match or null.
        /// </summary>
        private bool isIxneviaRunning(out Process o_IxneviaProcess, out Process o_IxneviaStoreProcess)
        {
            bool result = false;
            o_IxneviaProcess = null;
            var processArray = Process.GetProcessesByName(k_Ixnevia);
            if (processArray.Length > 0)
            {
                o_IxneviaProcess = processArray[0];
                result = true;
            }

            o_IxneviaStoreProcess = null;
            processArray = Process.GetProcessesByName("IxneviaStore");
            if (processArray.Length > 0)
            {
                o_IxneviaStoreProcess = processArray[0];
                result = true;
            }

            return result;
        }



        /// <summary>
        /// Reads the whole response with a 1-second request timeout and decodes each block as
        /// ASCII. An empty body gives an empty string, and any error is logged and thrown again.
        /// </summary>
        private string readUrlData(string i_Url)
        {
            string result = String.Empty;

            try
            {
                StringBuilder sb = new StringBuilder();

                byte[] buf = new byte[8192];

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(i_Url);
                request.Timeout = 1000;

                Stream resStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();

                string tempString = null;
                int count = 0;

                do
                {
                    count = resStream.Read(buf, 0, buf.Length);
                    if (count != 0)
                    {
                        tempString = Encoding.ASCII.GetString(buf, 0, count);
                        sb.Append(tempString);


                    }
                }
                while (count > 0);
                LogInfo(sb.ToString());
                if (sb.Length > 0)
                {
                    result = sb.ToString();
                }


            }
            catch (Exception exception)
            {
                CatchException("Unable to fetch download url", exception);
                throw exception;
            }

            return result;
        }

        /// <summary>
        /// Removes the start menu folder named after a previous partner, if any, then writes
        /// Ixnevia.lnk with -from-startmenu into the current folder.
        /// </summary>
        private void setProgramFilesShortcut()
        {
            LogInfo("Ixnevia setup - Setting programfiles shortcut");

            try
            {
                // The folder is created before any old folder is removed and before the link is
                // saved into it.
                if (!System.IO.Directory.Exists(m_PartnerStartMenuFolder))
                    System.IO.Directory.CreateDirectory(m_PartnerStartMenuFolder);

                if (!string.IsNullOrEmpty(s_PreviousPartnerName))
                {
                    var oldPartnerStartMenuFolder = System.IO.Path.Combine(m_StartMenuFolder, s_PreviousPartnerName);
                    if (System.IO.Directory.Exists(oldPartnerStartMenuFolder))
                    {
                        try
                        {
                            System.IO.Directory.Delete(oldPartnerStartMenuFolder, true);
                        }
                        catch (Exception exception)
                        {
                            CatchException("Unable to delete previous partner start menu folder", exception);
                        }
                    }
                }

                // The shell link is created through COM, and IPersistFile.Save writes the .lnk
                // file, replacing one that already exists.
                IShellLinkW link = (IShellLinkW)new ShellLink();
                link.SetPath(System.IO.Path.Combine(m_IxneviaTargetDir, k_IxneviaLauncher));
                link.SetWorkingDirectory(m_IxneviaTargetDir);
                link.SetDescription("Launch Ixnevia");
                link.SetArguments("-from-startmenu");
                ((IPersistFile)link).Save(System.IO.Path.Combine(m_PartnerStartMenuFolder, "Ixnevia.lnk"), true);


            }
            catch (Exception exception)
            {
                CatchException("Unable to write shortcut link to start menu", exception);
            }
        }

        /// <summary>
        /// Removes the previous partner's icon, then writes Ixnevia.lnk on the all-users desktop,
        /// pointing at the launcher with -from-desktop and using the install folder as working
        /// directory.
        /// </summary>
        private void createDesktopIconShortcut()
        {
            try
            {
                DeleteDesktopShortcut(s_PreviousPartnerName);
                IShellLinkW link = (IShellLinkW)new ShellLink();
                link.SetPath(System.IO.Path.Combine(m_IxneviaTargetDir, k_IxneviaLauncher));
                link.SetWorkingDirectory(m_IxneviaTargetDir);
                link.SetDescription("Launch Ixnevia");
                link.SetArguments("-from-desktop");
                ((IPersistFile)link).Save(System.IO.Path.Combine(CommonDesktopFolder, k_Ixnevia + ".lnk"), true);
            }
            catch (Exception exception)
            {
                CatchException("Unable to write shortcut link to desktop", exception);
            }
        }

        /// <summary>
        /// Returns the key name, with " SP" and the SP value when one is present, but only when
        /// Install reads "1". For example, "3.5" with SP=1 gives "3.5 SP1"; a key whose Install is
        /// missing or not "1" gives an empty string.
        /// </summary>
        private static string parseNetVersionRegisteryFolder(RegistryKey i_RegistryKey, string i_KeyName)
        {
            string result = string.Empty;
            var installedValue = i_RegistryKey.GetValue("Install");
            string installed = string.Empty;
            if (installedValue != null)
            {
                installed = Convert.ToString(installedValue);
            }

            if (installed == "1")
            {
                result += i_KeyName;
                var spValue = Convert.ToString(i_RegistryKey.GetValue("SP"));
                if (!string.IsNullOrEmpty(spValue))
                {
                    result += " SP" + spValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Fetching the setup and gamelist info asynchronously
        /// Validating that the method isn't called twice to avoid multiple async calls
        /// </summary>
        internal void getSetupAndGamesListUrlsAsync()
        {
            if (InstallerState == eInstallerState.FetchingSetupLink)
            {
                s_Logger.LogWarning("Already downloaded setup url");
                return;
            }

            // The state is set under the lock before the worker starts, so the check above turns
            // away a second call made after this point.
            lock (m_SyncObject)
            {
                InstallerState = eInstallerState.FetchingSetupLink;

                new AsyncAction(delegate
                {

                    LogInfo("Reading Setup Url location");
                    // A fixed install-API address is tried first. Only if that attempt fails is
                    // the request repeated with no override, leaving the API client's own address.
                    // A command-line override replaces both.
                    var result = RequestInstallInfo("https://installapi.vendor.example");
                    if (result == false)
                    {
                        result = RequestInstallInfo();
                    }

                    if (result == false)
                    {
                        // Both attempts failed. The field is set directly and the event raised by
                        // hand, so no state action runs for ErrorState.
                        m_InstallerState = eInstallerState.ErrorState;
                        onInstallerStateChanged();
                    }
                }).BeginInvoke(null, null);
            }
        }

		/// <summary>
		/// Fetches the install info and the game list and stores everything the later states need.
		/// Inside the action every failure is thrown, so InternetConnectionHelper.WebAction sees
		/// it. The helper gets 5 and 2000 for silent runs and 2 and 1000 otherwise. The final
		/// checkInstallerInitializationStatus call can move the state to Initialized.
		/// </summary>
		private bool RequestInstallInfo(string apiUrlOverride = null)
        {
            string urlOverride = String.IsNullOrEmpty(_options.APIUrlOverride) ? apiUrlOverride : _options.APIUrlOverride;
            var status = InternetConnectionHelper.WebAction(new InternetConnectionHelper.AsyncAction(() =>
            {
                try
                {
                    var installInfoResult = m_IxneviaAPI.GetInstallInfo(PartnerID, Channel, PartnerExtensionId,  _options.TaggedData.AppChannel, urlOverride, Language, GetDetections(), GetSystemInfoJson());

                    if (installInfoResult.Result == eAPIResult.Error)
                    {
                        throw new Exception("Unable to parse Setup info from the server");
                    }

                    if (installInfoResult.Result == eAPIResult.ClientSideError)
                    {
                        throw new Exception("Client side error");
                    }

                    // Prefers the 64-bit version info and falls back to the 32-bit one. Neither
                    // present means nothing can be installed.
                    var updateVersionInfo = SelectUpdateVersionInfo(installInfoResult);

                    if (updateVersionInfo == null)
                    {
                        throw new Exception("Didn't find a version to install");
                    }

                    InstallInfoResult = installInfoResult;
                    SetupUrl = updateVersionInfo.FullSetup.Url;					
					SetupVersion = updateVersionInfo.Version;
                    // The version, MD5 and SHA1 checksums are set on the setup helper before
                    // Reset.
                    m_setupDownloadHelper.SetupVersion = SetupVersion;
                    m_setupDownloadHelper.SetupChecksumMD5 = updateVersionInfo.FullSetup.Md5;
                    m_setupDownloadHelper.SetupChecksumSHA1 = updateVersionInfo.FullSetup.SHA1;
                    if (m_setupDownloadHelper != null)
                    {
                        m_setupDownloadHelper.Reset();
                    }
                    // Asked with version "0.0.0". With no game list URL in the reply, the setup
                    // helper's next state skips straight to the bundled apps, and
                    // ExtractGzippedGameList later returns early.
                    var gameListInfo = m_IxneviaAPI.CheckGameList(null, "0.0.0", PartnerID, 1, _options.APIUrlOverride);
                    if (string.IsNullOrEmpty(gameListInfo.GameListGzipURL))
                    {
                        s_Logger.LogError("Failed to retrieve gamelist info, skipping downloading of gamelist");
                        m_setupDownloadHelper.NextState = eInstallerState.DownloadingBundledApps;
                    }
					
                    GameListGzipUrl = gameListInfo.GameListGzipURL;
                    m_Ftue = installInfoResult.Ftue;
                    m_GaId = installInfoResult.GaId;
                    m_DefualtSkinId = installInfoResult.DefaultSkinId;
                    BundledAppsData = installInfoResult.BundledApps;
                    VideoEncoderSupport = installInfoResult.VideoEncoderSupport;
                    if (installInfoResult.AllowWindowsInsider)
                    {
                        _options.AllowOSInsider = true;
                    }
                    StateTimes = installInfoResult.StateTimes;
                    ContentRecommendation = installInfoResult.ContentRecommendation;
					// Experiments is never left null, so the headless and no-cmp edits below can
					// run without a null check.
					GlobalParamters.Experiments = installInfoResult.Experiments ?? new SerializableDictionary<string,string>();
                    if (Options.Headless)
                    {
                        // The indexer keeps a "headless" the server already sent from failing
                        // the attempt.
                        GlobalParamters.Experiments["headless"] = "true";
                        Logger.LogInfo("Add headless experiment");
                    }
                    // Remove returns false when the key is missing, so test CMP mode needs no
                    // check first.
                    if (Options.TestCMP)
                        GlobalParamters.Experiments.Remove("no-cmp");						

                    if (InstallInfoResultUpdate != null)
                    {
                        InstallInfoResultUpdate.Invoke(InstallInfoResult);
                    }

                    checkInstallerInitializationStatus();
                }
                catch (Exception exception)
                {
                    CatchException("Unable to get Setup/Gamelist url from server", exception);
                    throw exception;
                }
            }), IsSilentInstall ? 5 : 2, IsSilentInstall ? 2000 : 1000);

            return status;
        }

        /// <summary>
        /// Null only when the reply has neither version info. Otherwise the 64-bit info wins, and
        /// the choice is logged.
        /// </summary>
        private static dtoPublishVersion SelectUpdateVersionInfo(InstallInfoResult installInfoResult)
        {
            if (installInfoResult.UpdateVersionInfo64Bit == null && installInfoResult.UpdateVersionInfo == null)
            {
                return null;
            }
            var result = installInfoResult.UpdateVersionInfo64Bit;
            if (result == null)
            {
                result = installInfoResult.UpdateVersionInfo;
                s_Logger.LogInfo("Using 32bit version info");
            }
            else
            {
                s_Logger.LogInfo("Using 64bit version info");
            }
            return result;
        }

        /// <summary>
        /// Clears local app data but keeps what the run still needs. Only folders whose names end
        /// in the log, cache or settings name are handled specially, matched by suffix and ignoring
        /// case, so a folder named "ChangeLog" is also treated as the log folder. Every other
        /// subfolder is deleted whole, then every top-level file. Each deletion is tried on its
        /// own, and failures are logged.
        /// </summary>
        private void cleanIxneviaLocalAppData()
        {
            try
            {
				foreach(string subFolder in System.IO.Directory.GetDirectories(IxneviaAppDataPath, "*.*", System.IO.SearchOption.TopDirectoryOnly))
				{
					try
					{
                        // In the log folder the Apps subfolder is removed, and every file except
                        // those whose name contains "InstallerTrace".
                        if (subFolder.ToLower().EndsWith(k_InstallerLogsFolderName.ToLower()))
                        {
                            var appsLogsPath = System.IO.Path.Combine(subFolder, kInstallerAppsLogsFolderName);
                            try
                            {
                                Directory.Delete(appsLogsPath, true);
                            }
                            catch (Exception ex)
                            {
                            }


                            foreach (var logFile in System.IO.Directory.GetFiles(subFolder, "*.*", System.IO.SearchOption.TopDirectoryOnly))
                            {
                                if (logFile.Contains("InstallerTrace"))
                                {
                                    continue;
                                }
                                try
                                {
                                    System.IO.File.Delete(logFile);
                                }
                                catch (Exception exception)
                                {
                                    CatchException("Unable to delete log file: " + logFile, exception);
                                }
                            }
                        }
                        else if (subFolder.ToLower().EndsWith(k_InstallerCacheFolderName.ToLower()))
                        {
                            continue;
                        }
                        else if (subFolder.ToLower().EndsWith(k_InstallerSettingsFolderName.ToLower()))
                        {
                            var settingsBackupPath = System.IO.Path.Combine(subFolder, kInstallerSettingsBackupsFolderName);
                            try
                            {
                                Directory.Delete(settingsBackupPath, true);
                            }
                            catch(Exception ex)
                            {
                            }

                            foreach (var settingsSubFolder in System.IO.Directory.GetDirectories(subFolder))
                            {
                                try
                                {
                                    System.IO.Directory.Delete(settingsSubFolder, true);
                                }
                                catch (Exception exception)
                                {
                                    CatchException("Unabled to delete settings folder (LevelDB): " + settingsSubFolder, exception);
                                }
                            }

                            foreach (var settingsFile in System.IO.Directory.GetFiles(subFolder, "*.*", System.IO.SearchOption.TopDirectoryOnly))
                            {
                                if (settingsFile.ToLower().EndsWith(k_InstallerSettingsBasicFileName.ToLower()))
                                {
                                    continue;
                                }
                                try
                                {
                                    System.IO.File.Delete(settingsFile);
                                }
                                catch(Exception exception)
                                {
                                    CatchException("Unable to delete settings file: " + settingsFile, exception);
                                }
                            }
                        }
                        else
                        {
                            System.IO.Directory.Delete(subFolder, true);
                        }
					}
					catch(Exception exception)
					{
						CatchException("Unable to delete localappdata folder: " + subFolder, exception);
					}
				}

				foreach(var file in System.IO.Directory.GetFiles(IxneviaAppDataPath, "*.*", System.IO.SearchOption.TopDirectoryOnly))
				{
					try
					{
						System.IO.File.Delete(file);
					}
					catch(Exception exception)
					{
						CatchException("Unable to delete log file: " + file, exception);
					}
				}
            }
			catch(Exception exception)
			{
				CatchException("Unable to delete localappdata top folder", exception);
			}

        }

        /// <summary>
        /// Assembly-resolve handler. It strips the version, culture and key parts of the display
        /// name, so "Foo, Version=…" is looked up as the embedded resource "GarleTro.Lib.Foo.dll".
        /// </summary>
        private Assembly ResolveAssemblies(object sender, ResolveEventArgs args)
        {
            // Everything before the first comma is the simple name.
            return loadAssemblyByName(args.Name.Substring(0, args.Name.IndexOf(',')), null);
        }

        /// <summary>
        /// Results are cached by resource name under a lock. The embedded resource is copied into
        /// the installer cache folder, with any older copy replaced, and loaded from there. If
        /// saving fails, LoadFrom still tries the path, so an earlier file can be used. A missing
        /// resource returns null without caching, so the next request looks again. A culture-less
        /// name "Foo" becomes "&lt;cache&gt;\Foo.dll".
        /// </summary>
        private static Assembly loadAssemblyByName(string i_ResourceName, System.Globalization.CultureInfo i_CultureInfo)
        {
            string resourceName = String.Empty;

			if(i_ResourceName == "MyProgram.resources")
			{
				return null;
			}

			resourceName = String.Format("GarleTro.Lib.{0}.dll", i_ResourceName);
            if(s_LoadedAssemblies == null)
			{
				return null;
			}
                        
			lock(s_LoadedAssemblies)
            {
                Assembly resourceAssembly;
				if(!s_LoadedAssemblies.TryGetValue(resourceName, out resourceAssembly))
                {					
                    using(Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {						
                        if(input != null)
                        {
                            string resourceFileName = i_ResourceName;
                            if(i_CultureInfo != null)
                            {
                                // Satellite names start with a two-letter code and a dot, which
                                // Substring(3) drops before the code becomes a subfolder instead.
                                resourceFileName = i_ResourceName.Substring(3, i_ResourceName.Length - 3);
                                resourceFileName = System.IO.Path.Combine(i_CultureInfo.TwoLetterISOLanguageName, resourceFileName);
                            }
                            resourceFileName = System.IO.Path.Combine(IxneviaInstallerCacheFolder, resourceFileName + ".dll");

                            try
                            {
                                if (!Directory.Exists(System.IO.Path.GetDirectoryName(resourceFileName)))
                                {
                                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(resourceFileName));
                                }
                                File.Delete(resourceFileName);
                                using (var output = File.OpenWrite(resourceFileName))
                                {
                                    FilesHelper.CopyStream(input, output);
                                }
                            }
                            catch (Exception exception)
                            {
                                CatchException("Unable to save assemblies in Installer cache folder", exception);
							}

                            resourceAssembly = Assembly.LoadFrom(resourceFileName);
                            s_LoadedAssemblies.Add(resourceName, resourceAssembly);
                        }
                    }
                }

                return resourceAssembly;
            }
        }

        /// <summary>
        /// The updater-reported install directory when it exists; otherwise null, and also null
        /// when the check throws.
        /// </summary>
        private static string GetExistingInstalledDirectory()
        {
			string autoPartnerPath = TelviZa.CommonUpdaterMethods.GetIxneviaInstallDirectory();
			try
			{	
				if (Directory.Exists(autoPartnerPath))
				{
					return autoPartnerPath;
				}
			}
			catch(Exception)
			{ 
			}
            return null;            
        }

        private void compressFile(string logFilePath)
        {


            FileStream sourceFile = new System.IO.FileStream(logFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            byte[] fileToCompress = new byte[sourceFile.Length];
            int numBytesRead = sourceFile.Read(fileToCompress, 0, fileToCompress.Length);

            if (numBytesRead != fileToCompress.Length)
            {
                sourceFile.Close();
                LogInfo("Test Failed: Unable to read data from file");
                return;
            }
            sourceFile.Close();

            using (Stream originalFileStream = File.Create(logFilePath + ".gz"))
            {
#pragma warning disable CA1806 // Do not ignore method results
                GZipStream zipStream = new System.IO.Compression.GZipStream(originalFileStream, CompressionMode.Compress, true);

                zipStream.Write(fileToCompress, 0, fileToCompress.Length);
                zipStream.Flush();
                zipStream.Close();
                zipStream.Dispose();
                LogInfo(
                    "Original size: {0}, Compressed size: {1}",
                    fileToCompress.Length, originalFileStream.Length);


                originalFileStream.Flush();

                originalFileStream.Close();
            }
#pragma warning restore CA1806 // Do not ignore method results


        }


        #endregion
        #endregion

        /// <summary>
        /// Raised by the setter, and by hand when both install-info attempts fail. The handler runs
        /// on whichever thread set the state, often a worker thread.
        /// </summary>
        public event EventHandler<InstallerStateChangedEventArgs> InstallerStateChanged;

        /// <summary>
        /// The only path that runs state actions. A value equal to the current one is ignored, so
        /// no action runs twice in a row. The lock covers only the compare-and-set; the event and
        /// the action run outside it, on the caller's thread. Assigning m_InstallerState directly
        /// skips both the event and the action.
        /// </summary>
        public eInstallerState InstallerState
        {
            get { return m_InstallerState; }
            set
            {
                lock (this)
                {
                    if (value == m_InstallerState)
                    {
                        return;
                    }
                    m_InstallerState = value;
                }

                // This fires before the state action starts, so handlers hear of this state
                // before any state that the action moves on to.
                onInstallerStateChanged();

                switch (value)
                {
                    case eInstallerState.DownloadingSetup:
                        downloadSetup();
                        break;
                    case eInstallerState.DownloadingGamesList:
                        downloadGamelist();
                        break;
                    case eInstallerState.DownloadingBundledApps:
                        HandleCriInstallExtensions();
                        if(!downloadBundledApps())
                        {
                            // Nothing to download, so the state moves at once to the bundled-app
                            // helper's NextState through a nested set.
                            InstallerState = m_bundledAppsDownloadHelper.NextState;
                        }
                        break;
                    case eInstallerState.Installing:
                        installIxnevia();
                        break;
					case eInstallerState.InstallingDotNetPrerequisites:
						InstallDotNetPrerequisitesAsync();
						break;
                    case eInstallerState.PostInstallation:
                        PerformPostInstallationAsync();
                        break;
					case eInstallerState.UpdateDefaultExtensions:
                        UpdateDefaultExtensionsAsync();
                        break;
                    case eInstallerState.InstalledSuccessfully:
                        // An interactive run stops here, and the UI calls
                        // LaunchIxneviaAndCloseInstallerAsync. A silent run launches and closes on
                        // its own.
                        if (IsSilentInstall)
                        {
                            LaunchIxneviaAndCloseInstallerAsync(true);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Reports the field's value at the moment of raising, which a nested set may already have
        /// changed.
        /// </summary>
        private void onInstallerStateChanged()
        {
            if (InstallerStateChanged != null)
            {
                InstallerStateChanged(this, new InstallerStateChangedEventArgs() { InstallerState = m_InstallerState });
            }
        }

        private eInstallerState m_InstallerState;

        private string m_TenDigitsSemiUniqueOW_Name;
        /// <summary>
        /// Created on first read. Random.Next(1000000000, int.MaxValue) returns a value from
        /// 1000000000 to 2147483646, always ten digits, so Substring(0, 10) keeps it whole;
        /// 1234567890 stays "1234567890".
        /// </summary>
        public string TenDigitsSemiUniqueOW_Name
        {
            get
            {
                if (string.IsNullOrEmpty(m_TenDigitsSemiUniqueOW_Name))
                {
                    Random rnd = new Random();
                    m_TenDigitsSemiUniqueOW_Name = (rnd.Next(1000000000, int.MaxValue)).ToString().Substring(0, 10);
                    LogInfo("OW Installer - TenDigitsSemiUniqueOW_Name: " + m_TenDigitsSemiUniqueOW_Name);
                }
                return m_TenDigitsSemiUniqueOW_Name;
            }
        }

        /// <summary>
        /// Static so the static registry and offline code can log through the same logger.
        /// </summary>
        public static void CatchException(string i_Message, Exception ex)
        {			
			Logger.HandleCatch(ex, i_Message);
        }

        public static void LogInfo(string i_LogLine, params object[] i_Args)
        {
            Logger.LogInfo(i_LogLine, i_Args);
        }

        /// <summary>
        /// Copies the named manifest resource to path in 4 KB blocks, replacing any file there. A
        /// missing resource writes nothing.
        /// </summary>
        public static void WriteResourceToFile(Assembly assembly, string resname, string path)
        {
            using Stream input = assembly.GetManifestResourceStream(resname);

            if (input != null)
            {
                using (FileStream output = new FileStream(path, FileMode.Create))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead;
                    while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }


        /// <summary>
        /// Returns false when this is not an offline run or no IxneviaSetup.exe sits beside the
        /// installer, and the caller then goes online. Otherwise the setup runs in the background
        /// and this returns true.
        /// </summary>
        private bool InstallOffLine(InstallIxneviaSetupCallback i_Callback)
        {
            if (!OfflineInstaller)
            {
                return false;
            }
            string setupFilePath;
            try
            {
                // A null InstallerExecutePath makes GetDirectoryName return null and Combine
                // throw. The catch then gives false and the online flow runs.
                setupFilePath = System.IO.Path.Combine(Path.GetDirectoryName(InstallerExecutePath), k_offlineIxneviaSetupFileName);

                if (!File.Exists(setupFilePath))
                {
                    LogInfo("Offline Ixnevia Installer - can't find setup file: " + setupFilePath);
                    return false;
                }
                LogInfo("Ixnevia Installer - Start offline installation: " + setupFilePath);
            }
            catch
            {
                return false;
            }
            // The setup runs on a worker thread. On success a SYSTEM-account run only prepares for
            // the next user login, while a user run installs the bundled apps from the offline
            // FirstRun.xml and then does the post-install steps without the bundled-app step. A
            // failed setup skips both and goes straight to the callback.
            new AsyncAction(() =>
            {
                // The field is assigned directly, which skips the InstallerState setter. Setting
                // the property would start installIxnevia and the online setup flow as well.
                m_InstallerState = eInstallerState.Installing;
                var installationResults = tryInstallIxnevia(setupFilePath);
                if (installationResults == eIxneviaInstallationResult.InstalledSuccesfully)
                {

                    if (_options.RunAsSystemAccount)
                    {
                        InitAfterSuccessfulInstallationAsSystemAccount();
                    }
                    else
                    {
                        if (m_BundledAppsList == null)
                        {
                            m_BundledAppsList = new List<BundledApp>();
                        }

                        var installerDirectory = Path.GetDirectoryName(InstallerExecutePath);

                        IxneVia.Client.CommonUtils.FirstRun.FirstRunData firstRunData = null;

                        // Without an offline FirstRun.xml no bundled apps are installed and no
                        // FirstRun.xml is written.
                        if (TryLoadingOfflineFirstRun(installerDirectory, out firstRunData))
                        {
                            CollectOfflineBundledApps(firstRunData, m_BundledAppsList, Path.GetDirectoryName(InstallerExecutePath));
                            installBundledApps(m_BundledAppsList, firstRunData);
                        }

                        initAfterSuccessfullInstallation(false);
                    }
                }

                // The callback runs under the same lock LaunchIxneviaAndCloseInstallerAsync takes
                // before Application.Exit, so the two never overlap.
                lock (m_SyncObject)
                {
                    if (i_Callback != null)
                    {
                        i_Callback(installationResults);
                    }
                }
                // A SYSTEM-account run ends the application itself after the callback, since no
                // user is present to close it.
                if (_options.RunAsSystemAccount)
                {
                    System.Windows.Forms.Application.Exit();
                }
            }).BeginInvoke(null, null);

            return true;
        }

        /// <summary>
        /// False when FirstRun.xml is missing or cannot be deserialized; failures are logged.
        /// FileShare.ReadWrite lets the file be read while another process holds it open for
        /// writing.
        /// </summary>
        private static bool TryLoadingOfflineFirstRun(string sourceDirectory, out IxneVia.Client.CommonUtils.FirstRun.FirstRunData firstRunData)
        {
            firstRunData = null;
            var firstRunFile = Path.Combine(sourceDirectory, k_IxneviaFirstRun);

            if (!File.Exists(firstRunFile))
            {
                return false;
            }

            try
            {
                var xmlSerializer = new XmlSerializer(typeof(IxneVia.Client.CommonUtils.FirstRun.FirstRunData));
                using (Stream fileWriteStream = new FileStream(firstRunFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    firstRunData = (IxneVia.Client.CommonUtils.FirstRun.FirstRunData)xmlSerializer.Deserialize(fileWriteStream);
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorEx("Failed to load FirstRun.xml", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the offline apps into apps, copying each .opk into the local app data temp folder.
        /// An error creating that folder is ignored, and the copies then fail and are logged one by
        /// one.
        /// </summary>
        private static void CollectOfflineBundledApps(IxneVia.Client.CommonUtils.FirstRun.FirstRunData frd, List<BundledApp> apps, string sourceDirectory)
        {
            try
            {
                var appDataTempFolder = IxneviaTempFilename.IxneviaLocalAppDataTempFolder;
                try
                {
                    if (!Directory.Exists(appDataTempFolder))
                    {
                        Directory.CreateDirectory(appDataTempFolder);
                    }
                }
                catch (Exception ex)
                {
                }

                if (frd.AppsToInstall != null)
                {
                    foreach (var app in frd.AppsToInstall)
                    {
                        CollectOffLineApp(apps, sourceDirectory, app, appDataTempFolder);
                    }
                    // The apps are handed on in apps; installBundledApps adds them back once.
                    frd.AppsToInstall.Clear();
                }
            }
            catch (Exception ex)
            {
                CatchException(@"CollectOfflineBundledApps error: ", ex);
            }
        }

        /// <summary>
        /// Every non-null app is added, even one without an .opk or whose copy fails.
        /// FailedDownload stays true until a copy succeeds. The copy then gets OpkPath
        /// "&lt;temp&gt;\&lt;guid&gt;" and file "&lt;guid&gt;.opk", the layout installBundledApps
        /// expects.
        /// </summary>
        private static void CollectOffLineApp(List<BundledApp> apps, string sourceDirectory, BundledApp app, string tempFolder)
        {
            try
            {
                if (app == null)
                {
                    return;
                }
                apps.Add(app);

                if (string.IsNullOrEmpty(app.OpkPath))
                {
                    return;
                }

                // For known status (if the opk failed to unpack)
                app.FailedDownload = true;

                var sourceOpkFile = Path.Combine(sourceDirectory, app.OpkPath);

                // An OpkPath such as "..\x.opk" resolves outside the installer folder and is
                // refused. The app keeps its original path and stays marked failed.
                if (!IsPathInsideDirectory(sourceDirectory, sourceOpkFile))
                {
                    Logger.LogWarning("Offline opk path of '" + (app.UID ?? "") + "' is outside the installer folder: " + app.OpkPath);
                    return;
                }

                if (File.Exists(sourceOpkFile))
                {
                    try
                    {
                        string newOpkpath = Path.Combine(tempFolder, Guid.NewGuid().ToString());
                        app.OpkPath = newOpkpath;
                        File.Copy(sourceOpkFile, newOpkpath + ".opk");
                        app.FailedDownload = false;

                        LogInfo(string.Format("Copy offline opk '{0}' to temp [{1} -> {2}]", app.UID, sourceOpkFile, tempFolder));
                    }
                    catch (Exception ex)
                    {
                        CatchException(
                            string.Format(
                            "bundle App fail to copy offline opk to temp [{0} -> {1}",
                            sourceOpkFile,
                            tempFolder),
                            ex);
                    }
                }
            }
            catch (Exception ex)
            {
                CatchException(string.Format("CollectOffLineApp error: {0}", (app.UID ?? "")), ex);
            }
        }

        /// <summary>
        /// The base gets exactly one trailing separator before the prefix test, so with base
        /// "C:\Inst", "C:\Inst\a.opk" passes and "C:\Inst2\a.opk" does not. GetFullPath resolves
        /// ".." first, so "C:\Inst\..\x.opk" becomes "C:\x.opk" and fails. An empty base means the
        /// current directory. Case is ignored.
        /// </summary>
        private static bool IsPathInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? Environment.CurrentDirectory : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Entry point for -completeofflineinstallation. Under SYSTEM it does nothing. After the
        /// offline setup has already completed, only GarleTroNonAdmin launches the client, and
        /// other executables reset the shortcuts. Otherwise it writes per-user registry data,
        /// bundled apps and the startup entry, then marks the setup complete.
        /// </summary>
        public static void CompleteOfflineInstallation()
        {
            FileInfo currentProcess = new FileInfo(Assembly.GetExecutingAssembly().Location);
            // Compared by file name only, ignoring case, so a copy of the non-admin installer
            // under that name counts.
            bool isNonAdminInstaller = string.Equals(currentProcess.Name, kGarleTroNonAdmin, StringComparison.InvariantCultureIgnoreCase);

            // Under SYSTEM both branches return; a missing installer file is only logged.
            if (OSInfoHelper.RunningAsSystemAccount())
            {
                if (!currentProcess.Exists)
                {
                    Logger.LogError("Failed to find installer EXE file: " + currentProcess.FullName);

                    return;
                }

                return;
            }

            // Reads the per-machine info written during the offline install: partner id, culture,
            // install folder and the completion flag.
            var info = new IxneviaInfo(IxneviaInfo.IxneviaInfoFile);

            if (info.OfflineInstallationComplete)
            {
                if (!isNonAdminInstaller)
                {
                    ResetCompleteOfflineInstallation(info);
                    return;
                }

                LaunchIxnevia(info);

                return;
            }

            initIxneviaRegistryKey();
            try
            {
                // Uses the partner id and culture saved during the SYSTEM install instead of this
                // process's statics.
                WritePartnerInformationToRegistry(false, info.PartnerId, info.CurrentCulture);
            }
            catch(Exception ex)
            {
                Logger.LogWarningEx("Failed when writing partner info to registry", ex);
            }

            InstallOfflineBundledApps(info);
            SetRunOnStartup(info);

            // The regular installer replaces the shortcuts that pointed at it. The non-admin
            // installer leaves its own shortcuts in place, so later starts come back here and only
            // launch the client.
            if (!isNonAdminInstaller)
            {
                ResetCompleteOfflineInstallation(info);
            }

            // Whether this flag persists is up to IxneviaInfo. It is set before the launch, so a
            // failed launch is not retried as a full completion.
            info.OfflineInstallationComplete = true;

            if (isNonAdminInstaller)
            {
                LaunchIxnevia(info);
            }
        }

        /// <summary>
        /// Uses the folder of the running installer, where the offline files were copied. Without
        /// FirstRun.xml it writes a minimal one from the saved info with no apps.
        /// </summary>
        private static void InstallOfflineBundledApps(IxneviaInfo info)
        {
            var installerDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            List<BundledApp> apps = new List<BundledApp>();

            IxneVia.Client.CommonUtils.FirstRun.FirstRunData firstRunData = null;
            if (TryLoadingOfflineFirstRun(installerDirectory, out firstRunData))
            {
                CollectOfflineBundledApps(firstRunData, apps, installerDirectory);
            }
            else
            {
                firstRunData = new IxneVia.Client.CommonUtils.FirstRun.FirstRunData()
                {
                    PartnerId = info.PartnerId,
                    Language = info.CurrentCulture,
                    NoAds = info.NoAds
                };
            }

            installBundledApps(apps, firstRunData);
        }

        private static bool RunOnStartupAlreadySet()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(kRunKey, true))
                {
                    var ixneviaRunOnStartup = key.GetValue(k_Ixnevia);
                    if (ixneviaRunOnStartup != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Always writes the launcher with -ixneviasilent into HKCU Run, replacing any existing
        /// Ixnevia value. Errors are logged, not thrown.
        /// </summary>
        private static void SetRunOnStartup(IxneviaInfo info)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(kRunKey, true))
                {
                    key.SetValue(k_Ixnevia, System.IO.Path.Combine(info.InstallFolder, k_IxneviaLauncher) + " -ixneviasilent");
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorEx("Failed to create start menu shortcuts", ex);
            }
        }

        /// <summary>
        /// Replaces the installer-based shortcuts with ones that start the launcher from the
        /// install folder.
        /// </summary>
        private static void ResetCompleteOfflineInstallation(IxneviaInfo info)
        {
            CreateNormalDesktopIconShortcut(info);
            UpdateStartMenuShortcuts(info);
        }

        /// <summary>
        /// Starts the launcher from the saved install folder with no arguments. Any start failure
        /// shows a message box, so this path needs an interactive session.
        /// </summary>
        private static void LaunchIxnevia(IxneviaInfo info)
        {
            var owLancherProcess = System.IO.Path.Combine(info.InstallFolder, k_IxneviaLauncher);
            var startInfo = new ProcessStartInfo()
            {
                WorkingDirectory = info.InstallFolder,
                FileName = owLancherProcess
            };
            try
            {
                IxneVia.Client.CommonUtils.ProcessHelper.Start(startInfo);
            }
            catch
            {
                MessageBox.Show("It seems like the Ixnevia installation on this computer is corrupted.\nPlease visit https://www.vendor.example to install a fresh copy.");
            }
        }

        /// <summary>
        /// Deletes the old common-desktop Ixnevia.lnk, ignoring errors, and saves a launcher
        /// shortcut with no arguments.
        /// </summary>
        private static void CreateNormalDesktopIconShortcut(IxneviaInfo info)
        {
            try
            {
                var desktopShortcutPath = Path.Combine(CommonDesktopFolder, k_Ixnevia + ".lnk");
                try
                {
                    File.Delete(desktopShortcutPath);
                }
                catch (Exception ex)
                {
                }

                IShellLinkW link = (IShellLinkW)new ShellLink();
                link.SetPath(System.IO.Path.Combine(info.InstallFolder, k_IxneviaLauncher));
                link.SetWorkingDirectory(info.InstallFolder);
                link.SetDescription("Launch Ixnevia");
                ((IPersistFile)link).Save(desktopShortcutPath, true);
            }
            catch (Exception exception)
            {
                CatchException("Unable to write shortcut link to desktop", exception);
            }
        }

        /// <summary>
        /// Removes the empty common start menu folder and writes a per-user start menu shortcut. If
        /// the common folder cannot be removed and still holds Ixnevia.lnk, the per-user one is
        /// skipped so no duplicate entry appears.
        /// </summary>
        private static void UpdateStartMenuShortcuts(IxneviaInfo info)
        {
            try
            {
                var startMenuFolder = Path.Combine(CommonProgramsFolder, k_Ixnevia);
                try
                {
                    if (Directory.Exists(startMenuFolder))
                    {
                        // The non-recursive Directory.Delete throws for a folder that still holds
                        // files, so it only succeeds for an empty folder.
                        Directory.Delete(startMenuFolder);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogErrorEx("Failed to delete the Ixnevia common start menu folder", ex);
                    if (File.Exists(Path.Combine(startMenuFolder, k_Ixnevia + ".lnk")))
                    {
                        return;
                    }
                }
                // Uses Environment's per-user Start Menu rather than CurrentUserUtils, and creates
                // the folder when needed.
                startMenuFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
                startMenuFolder = Path.Combine(startMenuFolder, k_Ixnevia);
               
                Directory.CreateDirectory(startMenuFolder);

                IShellLinkW link = (IShellLinkW)new ShellLink();
                link.SetPath(System.IO.Path.Combine(info.InstallFolder, k_IxneviaLauncher));
                link.SetWorkingDirectory(info.InstallFolder);
                // This per-user link starts the launcher with -completeofflineinstallation.
                link.SetArguments("-completeofflineinstallation");
                link.SetDescription("Launch Ixnevia");

                IPersistFile persist = (IPersistFile)link;
                var newShortcutPath = Path.Combine(startMenuFolder, k_Ixnevia + ".lnk");
                persist.Save(newShortcutPath, true);
            }
            catch (Exception ex)
            {
                Logger.LogErrorEx("Failed to create common start menu shortcuts", ex);
            }
        }

        /// <summary>
        /// The SYSTEM-account variant writes only machine-wide data: HKLM partner values, MUID,
        /// next-login preparation and the success event. It does not change the installer state.
        /// </summary>
        private void InitAfterSuccessfulInstallationAsSystemAccount()
        {
            try
            {
                WritePartnerInformationToRegistry(true);
                WriteMachineUniqueIdToRegistry();
                PrepareForNextUserLogin();
                Analytics.InstalledSuccessfully();
            }
            catch(Exception ex)
            {
                Logger.HandleCatch(ex, "InitAfterSuccessfulInstallationAsSystemAccount error");
            }
        }

        /// <summary>
        /// IxneviaInfo values are set on a best-effort basis, and errors are swallowed. Shortcuts
        /// are created only when the installer copy to ProgramData succeeded.
        /// </summary>
        private void PrepareForNextUserLogin()
        {
            try
            {
                IxneviaInfo info = new IxneviaInfo(IxneviaInfo.IxneviaInfoFile);
                info.PartnerId = PartnerID;
                // A null CurrentCultureInfo throws here, and AllowInsider is then not set.
                info.CurrentCulture = CurrentCultureInfo.Name;
                info.AllowInsider = Options.AllowOSInsider;
            }
            catch(Exception ex)
            {
            }

            FileInfo copiedInstallerFilename;
            // Nothing else is set up when the copy fails. Otherwise the common start menu
            // shortcut, the RunOnce entry and, if chosen, the desktop icon all point at the copied
            // files.
            var copiedResult = CopyInstallerFilesToProgramData(out copiedInstallerFilename);
            if (!copiedResult)
            {
                return;
            }
            CreateStartMenuShortcuts(copiedInstallerFilename);
            RegisterInstallerToRunOnceOnStartup(copiedInstallerFilename);
            if (GlobalParamters.CreateIxneviaDesktopShortcut)
            {
                SetDesktopShortcut();
            }
        }

        /// <summary>
        /// Copies the running installer into IxneviaInfo.IxneviaSetupsFolder\installer, with its
        /// .config if possible, then the non-admin installer, FirstRun.xml and the .opk files from
        /// the folder in InstallerExecutePath. It returns true once the main executable copy
        /// succeeds; the other copies only log their failures.
        /// </summary>
        private bool CopyInstallerFilesToProgramData(out FileInfo copiedInstallerFilename)
        {
            copiedInstallerFilename = null;
            FileInfo currentProcess = new FileInfo(Assembly.GetExecutingAssembly().Location);
            if (!currentProcess.Exists)
            {
                s_Logger.LogError("Failed to find installer EXE file: " + currentProcess.FullName);

                return false;
            }

            var ixneviaInstallerFolder = Path.Combine(IxneviaInfo.IxneviaSetupsFolder, kInstallerDirectory);
            try
            {
                if (!Directory.Exists(ixneviaInstallerFolder))
                {
                    Directory.CreateDirectory(ixneviaInstallerFolder);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to create installer folder under ProgramData: " + ixneviaInstallerFolder, ex);

                return false;
            }

            try
            {
                File.Copy(currentProcess.FullName, Path.Combine(ixneviaInstallerFolder, currentProcess.Name), true);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to copy installer to ProgramData", ex);

                return false;
            }

            copiedInstallerFilename = new FileInfo(Path.Combine(ixneviaInstallerFolder, currentProcess.Name));
            try
            {
                File.Copy(currentProcess.FullName + ".config", Path.Combine(ixneviaInstallerFolder, currentProcess.Name) + ".config", true);
            }
            catch(Exception ex)
            {
                s_Logger.LogErrorEx("Failed to copy installer to ProgramData", ex);
            }

            // The non-admin installer is given the main installer's .config file as its own.
            CopyNonAdminInstaller(Path.GetDirectoryName(InstallerExecutePath), ixneviaInstallerFolder, currentProcess.FullName + ".config");
            CopyFirstRunAndOPKFiles(Path.GetDirectoryName(InstallerExecutePath), ixneviaInstallerFolder);

            return true;
        }

        /// <summary>
        /// FirstRun.xml and each top-level *.opk file are copied on their own, replacing existing
        /// files, so one failure does not stop the rest.
        /// </summary>
        private void CopyFirstRunAndOPKFiles(string installerDirectory, string destinationDirectory)
        {
            try
            {
                File.Copy(Path.Combine(installerDirectory, k_IxneviaFirstRun), Path.Combine(destinationDirectory, k_IxneviaFirstRun), true);
            }
            catch (Exception ex)
            {
                Logger.LogErrorEx("Failed to copy FirstRun.xml", ex);
            }

            foreach (var file in Directory.GetFiles(installerDirectory, kOPKFilesPattern))
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    var destinationPath = Path.Combine(destinationDirectory, fileInfo.Name);
                    File.Copy(Path.Combine(installerDirectory, fileInfo.Name), destinationPath, true);
                }
                catch (Exception ex)
                {
                    Logger.LogErrorEx("Failed to copy: " + file, ex);
                }
            }
        }
        
        /// <summary>
        /// Set only after the non-admin executable and its config were both copied. While it is
        /// null or the file is gone, the shortcut code falls back to the regular installer.
        /// </summary>
        FileInfo _nonAdminInstaller;
        private void CopyNonAdminInstaller(string installerDirectory, string destinationDirectory, string originalInstallerConfigFile)
        {
            try
            {
                File.Copy(Path.Combine(installerDirectory, kGarleTroNonAdmin), Path.Combine(destinationDirectory, kGarleTroNonAdmin), true);
                File.Copy(originalInstallerConfigFile, Path.Combine(destinationDirectory, kGarleTroNonAdmin) + ".config", true);
                _nonAdminInstaller = new FileInfo(Path.Combine(destinationDirectory, kGarleTroNonAdmin));
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("Failed to copy installer to ProgramData", ex);
            }
        }

        /// <summary>
        /// Adds an HKLM RunOnce entry so Windows starts the copied installer one time. The command
        /// is the quoted full path followed by " -completeofflineinstallation". A missing RunOnce
        /// key makes runOnce null, and the exception is logged.
        /// </summary>
        private static void RegisterInstallerToRunOnceOnStartup(FileInfo processToLaunchOnStartup)
        {
            RegistryKey runOnce = null;
            try
            {
                using (runOnce = Registry.LocalMachine.OpenSubKey(kRunOnceKey, true))
                {
                    string ixneviaStartCommand = string.Format("\"{0}\" -{1}", processToLaunchOnStartup.FullName, "completeofflineinstallation");
                    runOnce.SetValue(kRegKeyCompleteOfflineInstallation, ixneviaStartCommand);
                    s_Logger.LogInfo("Registered Installer to RunOnce");
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to retrieve RunOnce registry key", ex);
            }
        }

        /// <summary>
        /// Points the all-users desktop icon at the non-admin installer with
        /// -completeofflineinstallation, after removing the previous partner's icon. When that copy
        /// is missing it falls back to the normal launcher shortcut.
        /// </summary>
        private void CreateCompleteOfflineInstallationDesktopIconShortcut()
        {
            if (_nonAdminInstaller == null || !_nonAdminInstaller.Exists)
            {
                createDesktopIconShortcut();
                return;
            }

            try
            {
                DeleteDesktopShortcut(s_PreviousPartnerName);
                IShellLinkW link = (IShellLinkW)new ShellLink();
                link.SetPath(_nonAdminInstaller.FullName);
                link.SetArguments("-completeofflineinstallation");
                link.SetWorkingDirectory(_nonAdminInstaller.Directory.FullName);
                link.SetDescription("Launch Ixnevia");
                ((IPersistFile)link).Save(System.IO.Path.Combine(CommonDesktopFolder, k_Ixnevia + ".lnk"), true);
            }
            catch (Exception exception)
            {
                CatchException("Unable to write completeofflineinstallation shortcut link to desktop", exception);
            }
        }

        /// <summary>
        /// Creates the all-users Programs\Ixnevia folder and a link there with
        /// -completeofflineinstallation, aimed at the non-admin installer when present and
        /// otherwise at the copied installer.
        /// </summary>
        private void CreateStartMenuShortcuts(FileInfo processToLaunchOnStartup)
        {
            try
            {
                var startMenuFolder = Path.Combine(CommonProgramsFolder, k_Ixnevia);
                Directory.CreateDirectory(startMenuFolder);

                IShellLinkW link = (IShellLinkW)new ShellLink();
                if (_nonAdminInstaller == null || !_nonAdminInstaller.Exists)
                {
                    link.SetPath(processToLaunchOnStartup.FullName);
                    link.SetWorkingDirectory(processToLaunchOnStartup.Directory.FullName);
                    Logger.LogInfo("Creating common start menu shortcut to: " + processToLaunchOnStartup.FullName);
                }
                else
                {
                    link.SetPath(_nonAdminInstaller.FullName);
                    link.SetWorkingDirectory(_nonAdminInstaller.Directory.FullName);
                    Logger.LogInfo("Creating common start menu shortcut to: " + _nonAdminInstaller.FullName);
                }
                 
                link.SetArguments("-completeofflineinstallation");
                link.SetDescription("Launch Ixnevia");

                IPersistFile persist = (IPersistFile)link;
                var newShortcutPath = Path.Combine(startMenuFolder, k_Ixnevia + ".lnk");
                persist.Save(newShortcutPath, true);
            }
            catch (Exception ex)
            {
                Logger.LogErrorEx("Failed to create common start menu shortcuts", ex);
            }
        }
    }
}
