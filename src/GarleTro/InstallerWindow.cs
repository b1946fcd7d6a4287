/*
 * Runs the installer's main window. A web browser first shows a welcome page built from embedded
 * resources, then remote progress and finish pages, while the bottom row of a table layout is
 * rearranged between the welcome, download and finish button sets. An IxneviaInstaller object does
 * the work and reports back through its InstallerStateChanged and FileDownloadProgressChanged
 * events and through installIxneviaSetupCallback; UI updates from these are marshalled through
 * panelTopContainer.Invoke or SetControlPropertyThreadSafe. Each outcome sets m_ExitReason and the
 * installer's FinishType, which exitSequence sends to analytics when the window closes. In silent
 * mode, error dialogs are replaced by recording LastInstallerErrorCode and closing the window.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ObroLor;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Resources;
using IxneVia.Client.CommonUtils.Resources;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.IxneviaAPI;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using GarleTro.Enums;
using GarleTro.Culture;
using GarleTro.DownloadHelpers;
using GarleTro.Helpers;

#endregion

namespace GarleTro
{
    /// <summary>
    /// The form owns one IxneviaInstaller for its whole life. Call StartInstallProcess after
    /// construction to begin; results then come back through the event handlers and the
    /// installation callback below.
    /// </summary>
    public class InstallerWindow : Form
    {
        #region Constants

        /// <summary>
        /// Win32's WM_USER value; WndProc reacts only to a message with exactly this number.
        /// </summary>
        public const uint WM_USER = 0x400;
        /// <summary>
        /// Event name used both when the write-permission check fails and in exitSequence, so both
        /// kinds of exit land under one analytics category.
        /// </summary>
        private const string k_InstallerExitAuditingEventCaregory = "Installer Exit";
        private const string k_InstallerServerHtml = "http://www.installer-vendor.example/installer/March_2012/InstallerServerPage.html?pid={0}&langid={1}&state={2}";

        #endregion

        #region Fields

        /// <summary>
        /// Shared by all instances; LogInfo forwards to it.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Created in the constructor after InitializeComponent. It is swapped into
        /// panelTopContainer in place of webBrowser while the options screen is shown.
        /// </summary>
        OptionsPage panelOptions;

        /// <summary>
        /// Click counter for the MiniSTP preview cycle in tableLayoutPanel1_Click; it runs 1, 2, 3
        /// and then back to 0.
        /// </summary>
        int webBrowserState;
        bool m_TestHTMLs = false;
        /// <summary>
        /// Enables the click-driven page preview that the constructor wires to tableLayoutPanel1.
        /// </summary>
        bool m_MiniSTPMode = false;
        /// <summary>
        /// When set, applyInstallerSkin opens every error window in turn for inspection.
        /// </summary>
        bool m_DebugErrorWindows = false;
        /// <summary>
        /// Label sent with the exit analytics event. It stays null until some outcome sets it, and
        /// OnClosing fills in a cancellation value if it is still empty.
        /// </summary>
        string m_ExitReason = null;
        /// <summary>
        /// Welcome HTML after placeholder substitution; initInstallerBrowser rebuilds it on every
        /// skin change and on every reset.
        /// </summary>
        string m_WelcomeHtmlFile;
        
        /// <summary>
        /// Set when the arguments contain the key testdotNET. CheckForPrerequisite then takes its
        /// .NET error path even when the installed version qualifies.
        /// </summary>
        bool m_TestdotNetInstallation;

        /// <summary>
        /// Exposed to page script as webBrowser.ObjectForScripting; its two events are wired in the
        /// constructor.
        /// </summary>
        private JSHandler m_jsHandler = new JSHandler();
        /// <summary>
        /// Maps each control to its font from before any DPI shrinking, so repeated calls to
        /// fixFontSizeAccordingToDPI start from the same size instead of shrinking further each
        /// time.
        /// </summary>
        private Dictionary<Control, Font> m_ControlsOriginalFonts = new Dictionary<Control, Font>();
        /// <summary>
        /// When true, OnClosing skips the exit confirmation and runs exitSequence directly. It is
        /// set by success, already-installed, the write-permission failure and silent-mode errors.
        /// </summary>
        private bool m_InstallerCanExitsFreely = false;
        private bool m_OptionsScreen_WhiteBackground = false;
        /// <summary>
        /// Tracks whether panelOptions currently replaces webBrowser. btnOptions_Click toggles on
        /// it, and switchInstallerGUIToDownloadMode uses it to close the options screen.
        /// </summary>
        private bool m_OptionsScreenIsOn = false;

        #endregion

        #region Properties

        /// <summary>
        /// Created in the constructor and read by almost every handler in this window.
        /// </summary>
        internal IxneviaInstaller IxneviaInstallerObj;
        /// <summary>
        /// Page of the MainPageData entry last chosen by setupDownloadProgressChanged; the browser
        /// navigates only when this value changes.
        /// </summary>
        private string currentProgressPage = null;

        /// <summary>
        /// Holds the error from a silent install. openErrorMessageAsync sets it, and ShowFromTray
        /// shows it later and resets it to NoError.
        /// </summary>
        internal eInstallerErrorCode LastInstallerErrorCode = eInstallerErrorCode.NoError;

        /// <summary>
        /// Checks that the cache folder is writable and, if it is, writes the image resources the
        /// welcome HTML links to, then sets the options background and the window icon. When write
        /// permission is missing, it shows the error, records the finish type and an analytics
        /// event, allows free exit and closes the window. Exceptions thrown inside the try go to
        /// IxneviaInstaller.CatchException, and the window stays open.
        /// </summary>
        private void initInstallerSkin()
        {
            this.LogInfo("Init Installer Skins");

            string temporaryFolder = IxneviaInstaller.IxneviaInstallerCacheFolder;
            try
            {
                if (IxneviaInstaller.HasWriteAccessToFolder(temporaryFolder) == false)
                {
                    MessageBoxWindow.OpenErrorWindowAsync(eInstallerErrorCode.LocalAppDataWritePermissionsError, this.panelTopContainer, this.IxneviaInstallerObj);
                    m_ExitReason = "LocalAppData Write Permissions Error";
                    this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.NoAppDataWritePermission;
                    IxneviaInstallerObj.GoogleAnalyticsHelper.GAnalyticsAuditingEvent(GAuditing.eEventCategories.Installer, k_InstallerExitAuditingEventCaregory, m_ExitReason);
                    // Set before Close so that OnClosing skips the confirmation prompt.
                    m_InstallerCanExitsFreely = true;
                    Close();
                    return;
                }

                // Writes the images into the same cache folder whose path initInstallerBrowser
                // substitutes for %localappdata% in the welcome HTML.
                saveResourcesToDisk(Resources_0.ResourceManager);
                panelOptions.BackgroundImage = Resources_0.OptionsBackground_0;
                this.Icon = Resources_0.IconTrayIxnevia_32Bit_16_32_48;
                
            }
            catch (Exception ex)
            {
                IxneviaInstaller.CatchException("Unable to write default installer html to temporary folder", ex);
            }
        }

        /// <summary>
        /// Writes the welcome background, the preloader and the English welcome header from the
        /// resource manager into the cache folder, each only when the resource is a Bitmap; a
        /// missing resource is skipped without error. Because the names are built with index 0, the
        /// files are WelcomeBackground_0.jpg, preloader_0.gif and WelcomeTextHeader_0_en.png. A
        /// header file is then written for each localization language.
        /// </summary>
        private void saveResourcesToDisk(ResourceManager i_ResourceManager)
        {
            string temporaryFolder = IxneviaInstaller.IxneviaInstallerCacheFolder;
            object resource = null;
            resource = i_ResourceManager.GetObject("WelcomeBackground_" + 0);
            if (resource is Bitmap)
                (resource as Bitmap).Save(Path.Combine(temporaryFolder, "WelcomeBackground_" + 0 + ".jpg"));

            resource = i_ResourceManager.GetObject("preloader_" + 0);
            if (resource != null && resource is Bitmap)
                (resource as Bitmap).Save(Path.Combine(temporaryFolder, "preloader_" + 0 + ".gif"));

            // Welcome text header
            resource = i_ResourceManager.GetObject("WelcomeTextHeader_" + 0 + "_en");
            if (resource != null && resource is Bitmap)
                (resource as Bitmap).Save(Path.Combine(temporaryFolder, "WelcomeTextHeader_" + 0 + "_en.png"));
            // The English header is the fallback for every language; without it, no localized
            // header files are written at all.
            Bitmap WelcomeTextHeader_en = resource as Bitmap;
            if (WelcomeTextHeader_en != null && IxneviaInstaller.LocalizationLanguages != null)
            {
                // For languages "en" and "de", this writes WelcomeTextHeader_0_en.png again and
                // then WelcomeTextHeader_0_de.png, using the "de" bitmap when that resource exists
                // and the English one otherwise.
                foreach (string i_ResourceName in IxneviaInstaller.LocalizationLanguages)
                {
                    trySaveLocalizedResource(i_ResourceManager, "WelcomeTextHeader_" + 0 + "_" + i_ResourceName, WelcomeTextHeader_en, temporaryFolder); 
                }
            }
        }

        /// <summary>
        /// Saves the named bitmap to &lt;name&gt;.png in the folder. When the resource is missing
        /// or is not a Bitmap, it saves the English header under that same name instead, so each
        /// listed language ends up with a header file.
        /// </summary>
        private void trySaveLocalizedResource(ResourceManager i_ResourceManager, string i_ResourceName, Bitmap WelcomeTextHeader_en, string i_TemporaryFolder)
        {
            object resource = i_ResourceManager.GetObject(i_ResourceName);
            if (resource is Bitmap)
                (resource as Bitmap).Save(Path.Combine(i_TemporaryFolder, i_ResourceName + ".png"));
            else
                WelcomeTextHeader_en.Save(Path.Combine(i_TemporaryFolder, i_ResourceName + ".png"));
        }

        public bool IxneviaIsAlreadyInstalled { get; set; }

        /// <summary>
        /// Delegates to the options page, which holds the target path that downloadSetup later
        /// reads.
        /// </summary>
        private void initIxneviaTargetPath()
        {
            panelOptions.initIxneviaTargetPath();
        }

        /// <summary>
        /// On WM_USER (0x400) during a silent install, Program.OpenIxneviaInstallerWindow is
        /// called. Every message, this one included, still goes on to base.WndProc so normal window
        /// handling continues.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_USER)
            {
                if (IxneviaInstallerObj != null && IxneviaInstaller.IsSilentInstall)
                {
                    Program.OpenIxneviaInstallerWindow();
                }
            }
            base.WndProc(ref m);
        }
     
        #endregion

        #region Constructor

        /// <summary>
        /// Builds the installer object from the arguments, sends the launch analytics, then builds
        /// the controls. The order matters: panelOptions must exist before initLanguageSelector,
        /// because that call ends in applyInstallerSkin (directly, or through SelectedIndexChanged
        /// when SelectedIndex is set), and applyInstallerSkin uses panelOptions. The constructor
        /// ends by replaying the installer's current state through the state handler so the window
        /// starts in step with it.
        /// </summary>
        public InstallerWindow(
                    string i_Channel,
                    int? i_PartnerID,
                    string i_PartnerExtensionId,
                    string i_Language,
                    bool i_TesterMode,
                    bool i_MiniSTP,
                    bool i_TestHTMLs,
                    bool i_DebugErrorWindows,
                    IDictionary<string, string> i_ParsedArguments,
                    bool i_IsSilent,
                    bool i_NoAds,
                    bool i_NoAutoLaunch
                    )
        {
            m_TestHTMLs = i_TestHTMLs;
            m_MiniSTPMode = i_MiniSTP;
            m_DebugErrorWindows = i_DebugErrorWindows;
            // Stays empty when no AnalyticsParameters argument is given, and is passed on
            // unchanged to IxneviaInstaller.
            string analyticsParameters = string.Empty;
            if (i_ParsedArguments != null)
            {
                if (i_ParsedArguments.ContainsKey("AnalyticsParameters"))
                {
                    analyticsParameters = i_ParsedArguments["AnalyticsParameters"];
                }
                // Only the presence of the key matters; its value is ignored.
                if (i_ParsedArguments.ContainsKey("testdotNET"))
                {
                    m_TestdotNetInstallation = true;
                }
            }
            IxneviaInstallerObj = new IxneviaInstaller(
                i_Channel,
                i_PartnerID,
                i_PartnerExtensionId,
                i_Language,
                i_TesterMode,
                i_IsSilent,
                analyticsParameters,
                i_NoAds,
                i_NoAutoLaunch);
            // Silent and normal launches are reported under different event names, each carrying
            // the list of installed .NET versions.
            if (IxneviaInstallerObj.IsStartedAsSilentInstall)
                IxneviaInstallerObj.GoogleAnalyticsHelper.GAnalyticsAuditingEvent(GAuditing.eEventCategories.Funnel2, "Slient Installer Launched", IxneviaInstaller.AvailableDotNetVersionsInstalled());
            else
                IxneviaInstallerObj.GoogleAnalyticsHelper.GAnalyticsAuditingEvent(GAuditing.eEventCategories.Funnel2, "Installer Launched", IxneviaInstaller.AvailableDotNetVersionsInstalled());
            IxneviaInstallerObj.GoogleAnalyticsHelper.IxneviaAPIAuditingFunnelEvent("Installer Launched");
            this.IxneviaInstallerObj.InstallerStateChanged += m_IxneviaInstaller_InstallerStateChanged;
            this.IxneviaInstallerObj.FileDownloadProgressChanged += IxneviaInstallerObj_FileDownloadProgressChanged;
            this.LogInfo("Initializing Installer Window");
            InitializeComponent();
            this.panelOptions = new OptionsPage(this);
            initIxneviaTargetPath();
            m_jsHandler.EnableContinueButtonsEvent += new EventHandler(m_jsHandler_EnableContinueButtonsEvent);
            m_jsHandler.DoneLoadingInnerFrame += new EventHandler(m_jsHandler_DoneLoadingInnerFrame);
            // Page script can call into m_jsHandler, which raises the two events wired just above.
            webBrowser.ObjectForScripting = m_jsHandler;
            initLanguageSelector(i_Language);
         
            if (m_OptionsScreen_WhiteBackground)
                panelOptions.initWhiteOptionsScreen();

            // The DPI is compared as a string. Any value other than "96", such as "120", shrinks
            // both buttons by 2 points and calls the options page's fixDPIIssues2.
            string systemDPI = OSInfoHelper.GetSystemDPI();
            if (systemDPI != "96")
            {
                btnAgree.Font = new Font(btnAgree.Font.FontFamily, btnAgree.Font.Size - 2);
                btnCancel.Font = new Font(btnCancel.Font.FontFamily, btnCancel.Font.Size - 2);

                panelOptions.fixDPIIssues2();
            }

            #region MiniSTP

            if (m_MiniSTPMode)
            {
                // Only in MiniSTP mode does clicking the bottom panel cycle the browser through
                // the progress and finish pages.
                tableLayoutPanel1.Click += new EventHandler(tableLayoutPanel1_Click);
            }

            #endregion

            // The state is captured once, before the Invoke, so the marshalled call and the
            // fallback direct call both handle the same value.
            var e = new InstallerStateChangedEventArgs() { InstallerState = IxneviaInstallerObj.InstallerState };
            try
            {
                this.panelTopContainer.Invoke(new SomeAction(() =>
                    {
                        m_IxneviaInstaller_InstallerStateChanged(null, e);
                    }));
                
            }
            catch
            {
                //Exception while calling failed. This will occur if failed is called before
                //the container control (the Install window!) is created. but means
                //the installer is headless
                try
                {
                    m_IxneviaInstaller_InstallerStateChanged(null, e);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("InstallerStateChanged ctor error:", ex);
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each click advances webBrowserState and navigates to MainPageUrl with the state
        /// "progress" on 1, "progress-ixnevia" on 2 and "finish" on 3. It then resets to 0, so the
        /// fourth click shows "progress" again. InstallInfoResult.MainPageUrl is read on every
        /// click.
        /// </summary>
        private void tableLayoutPanel1_Click(object sender, EventArgs e)
        {
            if (m_MiniSTPMode)
            {
                webBrowserState++;

                if (webBrowserState == 1)
                    this.webBrowser.Navigate(generateInstallerHtmlServerUrl(IxneviaInstallerObj.InstallInfoResult.MainPageUrl, "progress"));
                else if (webBrowserState == 2)
                    this.webBrowser.Navigate(generateInstallerHtmlServerUrl(IxneviaInstallerObj.InstallInfoResult.MainPageUrl, "progress-ixnevia"));
                else if (webBrowserState > 2)
                {
                    webBrowserState = 0;
                    this.webBrowser.Navigate(generateInstallerHtmlServerUrl(IxneviaInstallerObj.InstallInfoResult.MainPageUrl, "finish"));
                }
            }
        }

        /// <summary>
        /// Starts installer initialization; its outcome arrives in installIxneviaSetupCallback and
        /// through InstallerStateChanged.
        /// </summary>
        public void StartInstallProcess()
        {
            this.IxneviaInstallerObj.InitializeInstaller(new InstallIxneviaSetupCallback(installIxneviaSetupCallback));
        }

        /// <summary>
        /// Reads the target path and the launch choice from the options page on the UI thread, then
        /// starts installation with the same callback used for initialization.
        /// </summary>
        private void downloadSetup()
        {
            this.panelTopContainer.Invoke(new SomeAction(() =>
            {
                this.IxneviaInstallerObj.TargetPath = this.panelOptions.TargetPath;
                this.IxneviaInstallerObj.LaunchAfterInstallation = this.panelOptions.ShouldLaunchWhenInstallationFinished;
                this.IxneviaInstallerObj.StartInstallationProcess(installIxneviaSetupCallback);
            }));
        }

        /// <summary>
        /// Dispatches download events by state. Progress goes to the UI update. A download error
        /// stores its message for the finish report before reporting the failure. A checksum error
        /// is routed into installIxneviaSetupCallback as SetupCheckSumError, so it shares that
        /// path's reporting.
        /// </summary>
        private void IxneviaInstallerObj_FileDownloadProgressChanged(object sender, FileDownloadProgressEventArgs e)
        {
            switch (e.DownloadState)
            {
                case GarleTro.Enums.eDownloadState.Downloading:
                    setupDownloadProgressChanged(e);
                    break;

                case GarleTro.Enums.eDownloadState.ErrorDownloading:
                    if (e.Message != null)
                    {
                        // Replaces any earlier FinishTypeInfo, so only the message is kept;
                        // exitSequence later adds download stats under keys not yet present.
                        this.IxneviaInstallerObj.FinishTypeInfo = new Dictionary<string, string>();
                        this.IxneviaInstallerObj.FinishTypeInfo.Add("Message", e.Message);
                    }
                    downloadFailed();
                    break;

                case GarleTro.Enums.eDownloadState.ErrorCheckSum:
                    installIxneviaSetupCallback(eIxneviaInstallationResult.SetupCheckSumError);
                    break;

                case GarleTro.Enums.eDownloadState.Idle:
                case GarleTro.Enums.eDownloadState.ErrorGeneral:
                default:
                    // Every other state sets the bar to full.
                    progressBar.Value = 100;
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke and is skipped when panelTopContainer is null. On
        /// the first progress event it switches the bar to continuous and sets tooltips naming the
        /// file URL. It then updates the bar and the label and picks the progress page for the
        /// current percentage. Exceptions are only logged, so they do not propagate to the event's
        /// sender.
        /// </summary>
        private void setupDownloadProgressChanged(FileDownloadProgressEventArgs e)
        {
            if (this.panelTopContainer != null)
            {
                try
                {
                    this.panelTopContainer.Invoke(new SomeAction(() =>
                    {
                        if (e.FileDownloadProgress.FirstTimeProgressChanged)
                        {
                            this.progressBar.Style = ProgressBarStyle.Continuous;
                            DownloadingToolTip.SetToolTip(this.lblProgress, "Downloading File: " + e.FileDownloadProgress.FileUrl);
                            DownloadingToolTip.SetToolTip(this.progressBar, "Downloading File: " + e.FileDownloadProgress.FileUrl);
                        }

                        this.progressBar.Value = e.FileDownloadProgress.ProgressPercentage;

                        this.lblProgress.Text = string.Format(Common.lbl_Progress_Downloading,
                                e.FileDownloadProgress.MegaBytesReceived, 
                                e.FileDownloadProgress.TotalMegaBytesToReceive, 
                                e.FileDownloadProgress.AverageDownloadRate);

                        bool updatePage = false;
                        // Scans MainPageData from the end and takes the first entry whose
                        // FromProgress is at or below the percentage. With FromProgress values 0,
                        // 40 and 80 and progress at 55, index 2 is skipped and index 1 is chosen.
                        for (int i = IxneviaInstallerObj.InstallInfoResult.MainPageData.Count-1; i >= 0 ; i--)
                        {
                            if (e.FileDownloadProgress.ProgressPercentage >= IxneviaInstallerObj.InstallInfoResult.MainPageData[i].FromProgress)
                            {
                                string page = IxneviaInstallerObj.InstallInfoResult.MainPageData[i].Page;

                                if (currentProgressPage != page)
                                {
                                    currentProgressPage = page;
                                    updatePage = true;
                                }
                                break;
                            }
                        }

                        // Navigation happens only when the page changes, so the page is not
                        // reloaded on every progress tick.
                        if(updatePage)
                            this.webBrowser.Navigate(new Uri(generateInstallerHtmlServerUrl(currentProgressPage, "progress")));
                    }));
                }
                catch (Exception ex)
                {
                    this.LogInfo("Unable to update download progress: " + ex);
                }
            }
        }

        /// <summary>
        /// Records the download failure for the exit report and shows the connection error (or,
        /// when silent, records it and closes). It then restores the welcome layout.
        /// </summary>
        private void downloadFailed()
        {
            m_ExitReason = "Download Failed";
            this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.DownloadFailed;
            openErrorMessageAsync(eInstallerErrorCode.ServerConnectionError);
            ResetInstallerButtons();
        }

        /// <summary>
        /// Final handler for installation results, reached from initialization, from
        /// StartInstallationProcess and from the checksum path. Each outcome sets m_ExitReason and
        /// FinishType for the exit report. Failures show an error and restore the welcome layout,
        /// while success and already-installed switch to the finish buttons.
        /// </summary>
        private void installIxneviaSetupCallback(eIxneviaInstallationResult i_InstallationResult)
        {
            this.LogInfo("Installation result: " + i_InstallationResult); 
         
            switch (i_InstallationResult)
            {
                case eIxneviaInstallationResult.InstalledSuccesfully:
                    this.LogInfo("Ixnevia installed successfully...");
                    onIxneviaSuccessfullyInstalled();
                    // Runs after onIxneviaSuccessfullyInstalled, so its values are the final ones,
                    // and allows the window to close without the confirmation prompt.
                    installerIsReadyToExit();
                    setInstallerButtonsToFinishState();
                    break;

                case eIxneviaInstallationResult.AlreadyInstalled:
                    // The text is cleared through the reflection setter, which marshals to the UI
                    // thread when needed; setInstallerButtonsToFinishState then writes the success
                    // text into the same label.
                    SetControlPropertyThreadSafe(lblFinished, "Text", "");
                    m_ExitReason = "Already Installed";
                    this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.AlredyInstalled;
                    m_InstallerCanExitsFreely = true;
                    setInstallerButtonsToFinishState();
                    break;

                case eIxneviaInstallationResult.InstallationTimedout:
                case eIxneviaInstallationResult.InstallationFailed:
                case eIxneviaInstallationResult.InstallationFatalError:
                    this.LogInfo("Ixnevia installation failed.");
                    m_ExitReason = "Installation Failed";
                    this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.InstallFailed;
                    openErrorMessageAsync(eInstallerErrorCode.GeneralInstallationError);
                    ResetInstallerButtons();
                    break;

                // Only the buttons are reset; this case sets no exit reason and opens no error
                // window.
                case eIxneviaInstallationResult.InstallationCancelledIxneviaIsRunning:
                    this.LogInfo("User didn't close ixnevia process before installation.");
                    ResetInstallerButtons();
                    break;

                case eIxneviaInstallationResult.SetupCheckSumError:
                    this.LogInfo("Download Setup does not match the server Setup checksum.");
                    this.IxneviaInstallerObj.GoogleAnalyticsHelper.GAnalyticsAuditingEvent(GAuditing.eEventCategories.Support, "Installer Exit Code", "Setup Exit Code: Checksum error");
                    m_ExitReason = "Checksum Error";
                    this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.ChecksumError;
                    openErrorMessageAsync(eInstallerErrorCode.GeneralInstallationError);
                    ResetInstallerButtons();
                    break;

                // Results not listed here leave the window unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Marks success for the exit report and allows closing without confirmation; Exit also
        /// calls it.
        /// </summary>
        private void installerIsReadyToExit()
        {
            m_ExitReason = "Installed Succesfully";
            this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.InstalledSuccesfully;
            m_InstallerCanExitsFreely = true;
         }

        /// <summary>
        /// Sends a tracking record, marks success and shows the remote finish page when install
        /// info exists. It then applies the startup and desktop-shortcut choices from the options
        /// page. A navigation failure is ignored so the startup and shortcut steps still run.
        /// </summary>
        private void onIxneviaSuccessfullyInstalled()
        {
            IxneviaAPI.Tracking.InsertStats(
                this.IxneviaInstallerObj.IxneviaAPI,
                null,
                null,
                0,
                null,
                3000,
                0);

            m_ExitReason = "Installed Successfully";
            this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.InstalledSuccesfully;
  
            try
            {
                if (this.IxneviaInstallerObj.InstallInfoResult != null)
                    this.webBrowser.Navigate(generateInstallerHtmlServerUrl(this.IxneviaInstallerObj.InstallInfoResult.MainPageUrl, "finish"));
            }
            catch
            {
                //nothing we can do...
            }

            this.IxneviaInstallerObj.RegisterIxneviaOnStartup(this.panelOptions.ShouldLaunchWhenWindowsStarts);
            // When the shortcut option is off, an icon left by a previous install is deleted
            // rather than kept.
            if (this.panelOptions.ShouldCreateDesktopShortcut)
            {
                this.IxneviaInstallerObj.SetDesktopShortcut();
            }
            else
            {
                this.IxneviaInstallerObj.DeletePreviouslyInstalledDesktopIcon();
            }
        }

        /// <summary>
        /// Maps installer states to UI changes. FetchingSetupLink disables Agree and shows the
        /// initializing text. Initialized checks for an existing install and then starts the
        /// download. ErrorState shows the connection error. DownloadingSetup loads the progress
        /// page. Installing sets a marquee bar. SetupInstalled checks the .NET prerequisite. The
        /// remaining states do nothing.
        /// </summary>
        private void m_IxneviaInstaller_InstallerStateChanged(object sender, InstallerStateChangedEventArgs e)
        {
            switch (e.InstallerState)
            {
                case eInstallerState.FetchingSetupLink:
                    SetControlPropertyThreadSafe(this.btnAgree, "Enabled", false);
                    this.panelTopContainer.Invoke(new SomeAction(() =>
                    {
                        this.DownloadingToolTip.SetToolTip(this.tableLayoutPanel1, "");
                        this.lblProgress.Text = Common.lbl_Progress_Initializing;
                    }));
                    break;

                case eInstallerState.Initialized:
                    this.panelTopContainer.Invoke(new SomeAction(() =>
                        {
                #region Check for same version installed
                            string currentVersion = this.IxneviaInstallerObj.CurrentlyInstalledVersion();
                            // A prompt is shown when a version is installed and Compare does not
                            // return -1; in silent mode it is never shown and the download goes
                            // ahead.
                            int compareVersions = VersionUtil.Compare(currentVersion, this.IxneviaInstallerObj.SetupVersion);
                            bool proceed = true;
                            if (!string.IsNullOrEmpty(currentVersion) && compareVersions != -1 && !IxneviaInstaller.IsSilentInstall)
                            {
                                // openErrorMessage returns the dialog's answer. A false result
                                // stops here, puts the installer back to Idle and restores the
                                // welcome buttons.
                                proceed = openErrorMessage(eInstallerErrorCode.IxneviaAlreadyInstalledError);
                                this.LogInfo("Another version of this product is already installed: " + currentVersion);
                            }
                            #endregion

                            if (proceed)
                            {
                                downloadSetup();
                                // This and downloadSetup run inside the same Invoke;
                                // downloadSetup's own Invoke, called from the UI thread, runs its
                                // delegate directly.
                                switchInstallerGUIToDownloadMode();
                            }
                            else
                            {
                                this.IxneviaInstallerObj.InstallerState = eInstallerState.Idle;
                                ResetInstallerButtons();
                            }
                        }));
                    break;

                case eInstallerState.ErrorState:
                    openErrorMessageAsync(eInstallerErrorCode.ServerConnectionError);
                    ResetInstallerButtons();
                    break;

                case eInstallerState.DownloadingSetup:
                    // Loads the first progress page; setupDownloadProgressChanged may switch to
                    // other pages as the percentage grows.
                    this.webBrowser.Navigate(generateInstallerHtmlServerUrl(this.IxneviaInstallerObj.InstallInfoResult.MainPageUrl, "progress"));
                    break;

                case eInstallerState.Installing:
                    SetControlPropertyThreadSafe(this.progressBar, "Style", ProgressBarStyle.Marquee);
                    SetControlPropertyThreadSafe(this.lblProgress, "Text", string.Format(Common.lblProgress_Installing, "Ixnevia"));
                    break;

                case eInstallerState.SetupInstalled:
                    // Only setups flagged as .NET 4.5 check the prerequisite here;
                    // CheckForPrerequisite repeats the same test.
                    if (IxneviaInstaller.IsdotNet45Setup)
                        CheckForPrerequisite();
                    break; 

                case eInstallerState.Idle:
                case eInstallerState.FetchingGameslistLink:
                case eInstallerState.DownloadingGamesList:
                case eInstallerState.DownloadingBundledApps:
                case eInstallerState.InstalledSuccessfully:
                default:
                    break;
            }

        }

        /// <summary>
        /// When the connection is lost, shows the connection error (or, when silent, records it)
        /// and restores the welcome layout.
        /// </summary>
        private void InternetConnectionHelper_InternetConnectionChanged(object sender, InternetConnectionChangedEventArgs e)
        {
            if (e.ConnecetedToTheInternet == false)
            {
                this.openErrorMessageAsync(eInstallerErrorCode.ServerConnectionError);
                ResetInstallerButtons();
            }
        }

        /// <summary>
        /// Without free exit, closing goes ahead only when no installation is running, the install
        /// is not silent and openErrorMessage returns true for the exit prompt; otherwise the close
        /// is cancelled. A silent install that has not reached a free-exit state therefore cannot
        /// close through this path. A close before anything set m_ExitReason is reported as a
        /// cancel before download.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (m_InstallerCanExitsFreely == false)
            {
                if (!this.IxneviaInstallerObj.IxneviaInstallationIsInProgress && 
                    !IxneviaInstaller.IsSilentInstall && 
                    openErrorMessage(eInstallerErrorCode.ExitBeforeInstallationCompletedError))
                {
                    if (string.IsNullOrEmpty(m_ExitReason))
                    {
                        m_ExitReason = "Cancelled before download";
                        this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.CancelBeforDownload;
                    }

                    exitSequence();
                    base.OnClosing(e);
                }
                else
                    e.Cancel = true;
            }
            else
            {
                exitSequence();
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// Sends the exit analytics and the finish report, then hides the window. It first
        /// unsubscribes the download handler so later progress events no longer update this window.
        /// For a cancel after the download started, or a failed download, the download rate and
        /// bytes received are added to FinishTypeInfo, each only if not already present, because
        /// switchInstallerGUIToDownloadMode may have added them.
        /// </summary>
        private void exitSequence()
        {
            this.IxneviaInstallerObj.FileDownloadProgressChanged -= IxneviaInstallerObj_FileDownloadProgressChanged;
            IxneviaInstallerObj.GoogleAnalyticsHelper.GAnalyticsAuditingEvent(GAuditing.eEventCategories.Installer, k_InstallerExitAuditingEventCaregory, m_ExitReason);

            if (this.IxneviaInstallerObj.FinishType == eInstallerFinishTypes.CancelAfterStartDownload || this.IxneviaInstallerObj.FinishType == eInstallerFinishTypes.DownloadFailed)
            {
                if (this.IxneviaInstallerObj.SetupDownloadHelper != null && this.IxneviaInstallerObj.SetupDownloadHelper.FileDownloadProgress != null)
                {
                    if (this.IxneviaInstallerObj.FinishTypeInfo == null)
                        this.IxneviaInstallerObj.FinishTypeInfo = new Dictionary<string, string>();

                    if (!this.IxneviaInstallerObj.FinishTypeInfo.ContainsKey("AverageDownloadRate"))
                        this.IxneviaInstallerObj.FinishTypeInfo.Add("AverageDownloadRate", this.IxneviaInstallerObj.SetupDownloadHelper.FileDownloadProgress.AverageDownloadRate.ToString());

                    if (!this.IxneviaInstallerObj.FinishTypeInfo.ContainsKey("BytesReceived"))
                        this.IxneviaInstallerObj.FinishTypeInfo.Add("BytesReceived", this.IxneviaInstallerObj.SetupDownloadHelper.FileDownloadProgress.BytesReceived.ToString());
                }
            }

            this.IxneviaInstallerObj.GoogleAnalyticsHelper.IxneviaAPIAuditFinishInstaller(this.IxneviaInstallerObj.FinishType, this.IxneviaInstallerObj.FinishTypeInfo);
            this.Visible = false; //in case user closed non-silent installer with close button we want it to be invisible until alll of the background work we have is done
        }

        /// <summary>
        /// Only the Agree button follows the ready flag.
        /// </summary>
        private void SetReadyButtons(bool isReady)
        {
            btnAgree.Enabled = isReady;
        }

        /// <summary>
        /// Calls the page's InnerFrameLoaded script function once the script side reports that its
        /// inner frame has loaded; nothing happens if no document is loaded.
        /// </summary>
        private void m_jsHandler_DoneLoadingInnerFrame(object sender, EventArgs e)
        {
            if (webBrowser.Document != null)
                webBrowser.Document.InvokeScript("InnerFrameLoaded");
        }

        private void m_jsHandler_EnableContinueButtonsEvent(object sender, EventArgs e)
        {
            SetReadyButtons(true);
        }

        #endregion

        #region Functions

        /// <summary>
        /// For callers off the UI thread. On the UI thread it marks success for the exit report,
        /// allows free exit and closes the form.
        /// </summary>
        internal void Exit()
        {
            panelTopContainer.Invoke(new SomeAction(()
                =>
                {
                    installerIsReadyToExit();
                    Close();
                }));
        }

        /// <summary>
        /// Rebuilds everything that depends on the language: the cache images, the welcome HTML,
        /// the window and button texts, the options page texts and the DPI adjustments. It runs
        /// once from the constructor and again after each language change. initInstallerSkin must
        /// come before initInstallerBrowser so the image files exist in the cache folder before the
        /// HTML that links to them loads.
        /// </summary>
        private void applyInstallerSkin()
        {
            this.LogInfo("Init Installer Texts");
            initInstallerSkin();
            initInstallerBrowser();
            this.Text = Common.windgarleTro_WindowTitle;

            panelOptions.applyInstallerSkin();

            btnCancel.Text = Common.btnCancel_DefaultText;
            btnAgree.Text = Common.btnAgree_DefaultText;

            // "System"  - Fonts will be dealt with only on a system DPI mode!
            string DPI_Setting = OSInfoHelper.GetSystemDPI();
            if (DPI_Setting != "96")
            {
                panelOptions.fixDPIIssues();
            }

            optionsBtnToolTip.SetToolTip(btnOptions, ObroLor.Common.toolTip_BtnOptions);
            panelOptions.SetBrowseButtonText(ObroLor.Common.btnBrowse);

            if (m_DebugErrorWindows)
            {
                openAllErrorWindowsForDebuging();
            }
        }

        /// <summary>
        /// fixes the size of fonts according to the DPI changes
        /// </summary>
        /// <param name="i_Control">the control need to be fixed</param>
        internal void fixFontSizeAccordingToDPI(Control i_Control, int i_MaximumWidth, int i_NumberOfLines)
        {
            // lets remember the original control font
            if (m_ControlsOriginalFonts.ContainsKey(i_Control))
            {
                // A repeat call first restores the stored original font, so the shrink loop below
                // always starts from the same size.
                i_Control.Font = m_ControlsOriginalFonts[i_Control];
            }
            else
            {
                m_ControlsOriginalFonts.Add(i_Control, i_Control.Font);
            }

            // lets decalre how many character we have in each line ..
            int charactersInLine = i_Control.Text.Length / i_NumberOfLines;
            // Measures one line's share of the text; with 40 characters over 2 lines, that is the
            // first 20. i_NumberOfLines must be positive, and text shorter than the line count
            // yields an empty sample.
            string ckeckString = i_Control.Text.Substring(0, charactersInLine);

            using (Graphics g = this.CreateGraphics())
            {
                // ... and let see how big is that space in the current Font?
                SizeF stringSize = g.MeasureString(ckeckString, i_Control.Font, new SizeF(this.Width, i_Control.Height));

                // lets decrease the Font untill it fits the provided space
                int numberOfFails = 0;
                // Each pass shrinks the font by one point and measures the sample again.
                while ((int)stringSize.Width > i_MaximumWidth)
                {
                    // if the string after the change is the same size ... we have to have more lines...
                    if (i_NumberOfLines > 1 && stringSize.Height < i_Control.Height / i_NumberOfLines)
                    {
                        // When the measured text is shorter than one line's share of the control
                        // height, the text is spread over one more line and the sample shrinks: 40
                        // characters over 3 lines gives 13.
                        i_NumberOfLines++;
                        charactersInLine = i_Control.Text.Length / i_NumberOfLines;
                        ckeckString = i_Control.Text.Substring(0, charactersInLine);
                    }

                    numberOfFails++;
                    i_Control.Font = new Font(i_Control.Font.FontFamily, i_Control.Font.Size - 1);
                    stringSize = g.MeasureString(ckeckString, i_Control.Font, new SizeF(this.Width, i_Control.Height));

                    // The sixth failed pass stops the loop, so the font loses at most 6 points; a
                    // 12-point font ends no smaller than 6 points.
                    if (numberOfFails > 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the embedded welcome HTML, fills its placeholders and shows it in the browser. It
        /// is called on every skin change and by ResetInstallerButtons to return to the welcome
        /// page. Any exception goes to IxneviaInstaller.CatchException and leaves the browser as it
        /// was.
        /// </summary>
        private void initInstallerBrowser()
        {
            #region Nkine

            this.LogInfo("Writing welcome HTMLS to localappdata folder");

            string temporaryFolder = IxneviaInstaller.IxneviaInstallerCacheFolder;
            this.LogInfo("Fixing welcome htmls image locations to localappdatapath: " + temporaryFolder);
            try
            {
                m_WelcomeHtmlFile = Properties.Resources.InstallerClientPage.ToString();
                // The cache path is written with forward slashes, so C:\Cache becomes C:/Cache
                // inside the page.
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%localappdata%", temporaryFolder.Replace('\\', '/'));
                // The partner id placeholder is always filled with 0 here.
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%pid%", 0.ToString());
                // The language code follows CurrentCultureInfo, which
                // languageSelector_SelectedIndexChanged changes before the skin is reapplied.
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%langId%", IxneviaInstaller.CurrentCultureInfo.TwoLetterISOLanguageName);
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%EulaLink%", "http://www.installer-vendor.example/legal/#EULA");
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%PrivacyLink%", "http://www.installer-vendor.example/legal/#Privacy-policy");
                
                webBrowser.DocumentText = m_WelcomeHtmlFile;
            }
            catch (Exception ex)
            {
                IxneviaInstaller.CatchException("Exception while parsing welcome html files", ex);
            }
            #endregion
        }

        /// <summary>
        /// this function checks if you have the prerequisite and if not it opens the prerequisite error window
        /// </summary>
        private void CheckForPrerequisite()
        {
            if (!IxneviaInstaller.IsdotNet45Setup)
            {
                this.LogInfo("CheckForPrerequisite Skip (do to 3.5)");
                return;
            }
            if (!IxneviaInstaller.IsDotNetVersionStandsForPrerequisite() || m_TestdotNetInstallation)
            {
                // The tracking record uses a different stats code for silent and for normal
                // installs, and passes the partner id as text.
                IxneviaAPI.Tracking.InsertStats(
                    this.IxneviaInstallerObj.IxneviaAPI,
                    null,
                    null,
                    0,
                    null,
                    IxneviaInstaller.IsSilentInstall ? 5101 : 5011,
                    0,
                    IxneviaInstaller.PartnerID.ToString());

                this.IxneviaInstallerObj.GoogleAnalyticsHelper.IxneviaAPIAuditingEvent(IxneviaInstaller.IsSilentInstall ?
                    eIxneviaAnalytics.InstallSilentDotNetError :
                    eIxneviaAnalytics.InstallDotNetError,
                    null);

                this.LogInfo("DotNetVersionStandsForPrerequisite error");
                
                try
                {
                    // The label update is skipped in silent mode, and any Invoke failure is
                    // ignored so the error path below still runs.
                    if (!IxneviaInstaller.IsSilentInstall)
                    {
                        this.panelTopContainer.Invoke(new SomeAction(() =>
                        {
                            this.lblProgress.Text = "Installing .NET Framework";
                        }));
                    }
                }
                catch { }

                openErrorMessageAsync(eInstallerErrorCode.DotNetPrerequisuiteError);

                // In silent mode, the .NET installation is started directly after the error is
                // recorded.
                if (IxneviaInstaller.IsSilentInstall)
                {
                    this.IxneviaInstallerObj.LaunchdotNetInstalltion();
                }
            }
        }

        /// <summary>
        /// Switches the bottom row from the welcome buttons to the progress bar and label. For
        /// setups not flagged .NET 4.5 that fail the prerequisite, it only shows the prerequisite
        /// error and leaves the layout alone. Otherwise it presets the exit reason and finish type
        /// to a cancel after the download started, so a close during the download is reported that
        /// way until a later outcome overwrites them.
        /// </summary>
        private void switchInstallerGUIToDownloadMode()
        {
            if (!IxneviaInstaller.IsdotNet45Setup && !IxneviaInstaller.IsDotNetVersionStandsForPrerequisite())
            {
                this.LogInfo("DotNetVersionStandsForPrerequisite error");
                openErrorMessageAsync(eInstallerErrorCode.DotNetPrerequisuiteError);
                return;
            }

            m_ExitReason = "Cancelled after starting to download";
            
            // Takes a snapshot of download stats when a download helper already reports progress;
            // this replaces any earlier FinishTypeInfo.
            if (this.IxneviaInstallerObj.SetupDownloadHelper != null && this.IxneviaInstallerObj.SetupDownloadHelper.FileDownloadProgress != null)
            {
                this.IxneviaInstallerObj.FinishTypeInfo = new Dictionary<string, string>();
                this.IxneviaInstallerObj.FinishTypeInfo.Add("AverageDownloadRate", this.IxneviaInstallerObj.SetupDownloadHelper.FileDownloadProgress.AverageDownloadRate.ToString());
                this.IxneviaInstallerObj.FinishTypeInfo.Add("BytesReceived", this.IxneviaInstallerObj.SetupDownloadHelper.FileDownloadProgress.BytesReceived.ToString());
            }

            this.IxneviaInstallerObj.FinishType = eInstallerFinishTypes.CancelAfterStartDownload;
            // The connection timer is stopped once the download starts.
            InternetConnectionHelper.StopInternetAdapterConnectionTimer();

            
            btnAgree.Enabled = false;
           
            // switch buttons...
            this.tableLayoutPanel1.Controls.Remove(btnAgree);
            this.tableLayoutPanel1.Controls.Remove(btnOptions);
            this.tableLayoutPanel1.Controls.Remove(languageSelector);

            // Both are removed first so that re-adding places them in new cells: the bar in row 1
            // and the label in row 2, each spanning columns 0 to 2, while btnCancel keeps column
            // 3.
            this.tableLayoutPanel1.Controls.Remove(progressBar);
            this.tableLayoutPanel1.Controls.Remove(lblProgress);

            this.tableLayoutPanel1.Controls.Add(progressBar, 0, 1);
            this.tableLayoutPanel1.SetColumnSpan(progressBar, 3);
            progressBar.Style = ProgressBarStyle.Marquee;

            this.tableLayoutPanel1.Controls.Add(lblProgress, 0, 2);
            this.tableLayoutPanel1.SetColumnSpan(lblProgress, 3);

            btnAgree.Enabled = true;

            // The options screen replaces webBrowser and would hide the progress pages, so it is
            // closed.
            if (m_OptionsScreenIsOn)
                hideOptionsScreen();
        }

        /// <summary>
        /// Runs on the UI thread. It clears the progress and cancel controls and places Finish in
        /// columns 2 and 3 of row 1, with the success text in columns 0 and 1.
        /// </summary>
        private void setInstallerButtonsToFinishState()
        {
            this.panelTopContainer.Invoke(new SomeAction(() =>
            {
                this.tableLayoutPanel1.Controls.Remove(lblProgress);
                this.tableLayoutPanel1.Controls.Remove(progressBar);
                this.tableLayoutPanel1.Controls.Remove(lblFinished);
                this.tableLayoutPanel1.Controls.Remove(btnCancel);
                this.btnFinish.Text = Common.btnFinish;
                this.tableLayoutPanel1.Controls.Add(btnFinish, 2, 1);
                this.tableLayoutPanel1.SetColumnSpan(btnFinish, 2);

                this.lblFinished.Text = string.Format(Common.lblFinished_Successfully, "Ixnevia");
                this.tableLayoutPanel1.Controls.Add(lblFinished, 0, 1);
                this.tableLayoutPanel1.SetColumnSpan(lblFinished, 2);
            }));
        }

        /// <summary>
        /// Returns to the welcome state after an error or refusal. It reloads the welcome HTML,
        /// clears the finish text and puts Options, Agree and Cancel back in row 1 in the cells
        /// that InitializeComponent uses. The language selector comes back only when more than one
        /// language exists, matching initLanguageSelector.
        /// </summary>
        private void ResetInstallerButtons()
        {
            initInstallerBrowser();
            SetControlPropertyThreadSafe(this.lblFinished, "Text", "");

            this.panelTopContainer.Invoke(new SomeAction(() =>
            {
                this.tableLayoutPanel1.Controls.Remove(progressBar);
                this.tableLayoutPanel1.Controls.Remove(lblProgress);

                // switch buttons...
                this.tableLayoutPanel1.Controls.Add(btnCancel, 3, 1);
                this.tableLayoutPanel1.Controls.Add(btnAgree, 2, 1);

                this.tableLayoutPanel1.Controls.Add(btnOptions, 0, 1);

                if (IxneviaInstaller.LocalizationLanguages != null && IxneviaInstaller.LocalizationLanguages.Length > 1)
                    this.tableLayoutPanel1.Controls.Add(languageSelector, 1, 1);

                btnAgree.Enabled = true;
            }));
        }

        /// <summary>
        /// Puts webBrowser back in place of panelOptions and restores the Options icon and tooltip.
        /// </summary>
        private void hideOptionsScreen()
        {
            this.panelTopContainer.Controls.Remove(panelOptions);
            this.panelTopContainer.Controls.Add(webBrowser);

            optionsBtnToolTip.SetToolTip(btnOptions, ObroLor.Common.toolTip_BtnOptions);
            btnOptions.Image = GarleTro.Properties.Resources.OptionsIcon;

            m_OptionsScreenIsOn = false;
        }

        /// <summary>
        /// Leaves silent mode, so later errors open dialogs. Any error recorded while silent is
        /// shown and then cleared.
        /// </summary>
        public void ShowFromTray()
        {
            IxneviaInstaller.IsSilentInstall = false;

            if (LastInstallerErrorCode != eInstallerErrorCode.NoError)
            {
                openErrorMessageAsync(this.LastInstallerErrorCode);
                LastInstallerErrorCode = eInstallerErrorCode.NoError;
            }
        }

        #endregion

        #region GUI Events

        /// <summary>
        /// When true, btnAgree_Click throws instead of continuing.
        /// </summary>
        public static bool SimulateCrash { get; set; }

        /// <summary>
        /// Starts initialization again, with a null callback, only when
        /// checkInstallerInitializationStatus reports false.
        /// </summary>
        internal void btnAgree_Click(object sender, EventArgs e)
        {
            if (SimulateCrash)
            {
                throw new Exception("Simulated Crash");
            }
            if (!this.IxneviaInstallerObj.checkInstallerInitializationStatus())
            {
                this.IxneviaInstallerObj.InitializeInstaller(null);
            }
        }

        /// <summary>
        /// Toggles between the options page and the browser inside panelTopContainer, switching the
        /// button's icon and tooltip to match.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (!m_OptionsScreenIsOn)
            {
                // going to the options screen... lets show it!
                panelOptions.Dock = DockStyle.Fill;
                panelTopContainer.Controls.Remove(webBrowser);
                panelTopContainer.Controls.Add(panelOptions);

                optionsBtnToolTip.SetToolTip(btnOptions, ObroLor.Common.toolTip_BtnOptions_AsBack);
                btnOptions.Image = GarleTro.Properties.Resources.OptionsBackIcon;

                m_OptionsScreenIsOn = true;
            }
            else
            {
                // going back to the welcome or progress screen, so hide the options screen
                hideOptionsScreen();
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            hideOptionsScreen();
        }

        /// <summary>
        /// Closing goes through OnClosing, which may ask for confirmation or cancel the close.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sends two launch-click analytics events, starts the asynchronous launch-and-close call
        /// and hides the window right away.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            this.IxneviaInstallerObj.GoogleAnalyticsHelper.GAnalyticsAuditingEvent(GAuditing.eEventCategories.Funnel2, "Installer Launch Clicked");
            this.IxneviaInstallerObj.GoogleAnalyticsHelper.IxneviaAPIAuditingFunnelEvent("Installer Launch Clicked");
            this.IxneviaInstallerObj.LaunchIxneviaAndCloseInstallerAsync(false);
            this.Visible = false;
        }

        /// <summary>
        /// Parameterless delegate used to pass lambdas to Invoke and BeginInvoke, which take a
        /// Delegate rather than a lambda.
        /// </summary>
        public delegate void SomeAction();

        /// <summary>
        /// Just calls MessageBoxWindow.OpenErrorWindow()
        /// </summary>
        /// <param name="i_InstallerErrorCode"></param>
        /// <returns>ret_true = Ignore. ret_false = exit</returns>
        private bool openErrorMessage(eInstallerErrorCode i_InstallerErrorCode)
        {
            // In silent mode no dialog opens, and the result is true.
            bool res = true;
            if (!IxneviaInstaller.IsSilentInstall)
            {
                res = MessageBoxWindow.OpenErrorWindow(i_InstallerErrorCode, IxneviaInstallerObj);
            }
            return res;
        }

        /// <summary>
        /// Just calls MessageBoxWindow.OpenErrorWindowAsync() or if IsSilentInstall - just sets LastInstallerErrorCode
        /// </summary>
        /// <param name="i_InstallerErrorCode"></param>
        /// <returns>ret_false = exit</returns>
        internal bool openErrorMessageAsync(eInstallerErrorCode i_InstallerErrorCode)
        {
            if (!IxneviaInstaller.IsSilentInstall)
            {
                MessageBoxWindow.OpenErrorWindowAsync(i_InstallerErrorCode, this.panelTopContainer, this.IxneviaInstallerObj);
                return true;
            }
            else
            {
                // Silent path: the code is kept for ShowFromTray, and the window closes itself.
                LastInstallerErrorCode = i_InstallerErrorCode;
                bool res = false;
                try
                {
                    // BeginInvoke queues the close so the caller gets false back at once;
                    // exceptions from queuing, such as when no window handle exists, are
                    // swallowed.
                    this.panelTopContainer.BeginInvoke(new SomeAction(() =>
                    {
                        // A connection error while offline is recorded as NoInternetConnection
                        // instead.
                        if (LastInstallerErrorCode == eInstallerErrorCode.ServerConnectionError && !InternetConnectionHelper.ConnectedToTheInternet)
                        {
                            LastInstallerErrorCode = eInstallerErrorCode.NoInternetConnection;
                        }
                        m_InstallerCanExitsFreely = true;
                        this.Close();
                    }));
                }
                catch
                {
                }
                return res;
            }
        }

        private void openAllErrorWindowsForDebuging()
        {
            // The flag is set only for the first window and put back right after it opens, then the
            // remaining windows open.
            bool isDotNet45Setup = IxneviaInstaller.IsdotNet45Setup;
            IxneviaInstaller.IsdotNet45Setup = true;
            MessageBoxWindow.OpenErrorWindowAsync(eInstallerErrorCode.DotNetPrerequisuiteError, this.panelTopContainer, this.IxneviaInstallerObj);
            IxneviaInstaller.IsdotNet45Setup = isDotNet45Setup;
            MessageBoxWindow.OpenErrorWindowAsync(eInstallerErrorCode.ServerConnectionError, this.panelTopContainer, this.IxneviaInstallerObj);
            MessageBoxWindow.OpenErrorWindowAsync(eInstallerErrorCode.GeneralInstallationError, this.panelTopContainer, this.IxneviaInstallerObj);
            MessageBoxWindow.OpenErrorWindowAsync(eInstallerErrorCode.DotNetPrerequisuiteError, this.panelTopContainer, this.IxneviaInstallerObj);
            MessageBoxWindow.OpenErrorWindowAsync(eInstallerErrorCode.LocalAppDataWritePermissionsError, this.panelTopContainer, this.IxneviaInstallerObj);
            openErrorMessage(eInstallerErrorCode.IxneviaAlreadyInstalledError);
            openErrorMessage(eInstallerErrorCode.ExitBeforeInstallationCompletedError);
            // A new Process is passed by reference, as the close-prompt method's signature
            // requires.
            Process gameProcess = new Process();
            MessageBoxWindow.OpenCloseIxneviaMessage_OMT(this.IxneviaInstallerObj, ref gameProcess);
            
        }

        /// <summary>
        /// Fills the %langid%, %pid% and %state% placeholders of a page URL, then passes the result
        /// through string.Format with no arguments. For ...?langid=%langid%&amp;state=%state%, with
        /// language en and state finish, the result is ...?langid=en&amp;state=finish.
        /// </summary>
        private string generateInstallerHtmlServerUrl(string i_BaseUrl, string i_State)
        {
            string urlWithParams = string.Empty;
            urlWithParams = string.Format(i_BaseUrl
                        .Replace("%langid%", IxneviaInstaller.CurrentCultureInfo.TwoLetterISOLanguageName)
                        .Replace("%pid%", IxneviaInstaller.PartnerID.ToString())
                        .Replace("%state%", i_State));
            
            return urlWithParams;
        }

        #endregion Webserver

        #region Language

        /// <summary>
        /// With more than one localization language, it fills the selector in list order and
        /// selects the matching language; otherwise it removes the selector and applies the skin
        /// directly. Setting SelectedIndex raises SelectedIndexChanged, which applies the skin, so
        /// both branches end in applyInstallerSkin.
        /// </summary>
        private void initLanguageSelector(string i_Language)
        {
            if(IxneviaInstaller.LocalizationLanguages != null && IxneviaInstaller.LocalizationLanguages.Length > 1)
            {
                int index = 0, defaultIndex = 0;
                // Sorting is turned off because defaultIndex counts insertion positions, which
                // must match the items' final positions.
                this.languageSelector.Sorted = false;
                foreach(string language in IxneviaInstaller.LocalizationLanguages)
                {
                    var lang = new System.Globalization.CultureInfo(language);
                    if(lang != null)
                    {
                        var langPair = new LanguagePair{ CultureInfo = lang, NativeName = lang.NativeName };
                        this.languageSelector.Items.Insert(index, langPair);
                        // Without a requested language, the current UI culture's two-letter code
                        // is matched; otherwise i_Language is. For languages en, de and fr with
                        // i_Language de, defaultIndex becomes 1; with no match it stays 0.
                        if(string.IsNullOrEmpty(i_Language) && lang.TwoLetterISOLanguageName.Equals(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
                            defaultIndex = index;
                        else if(!string.IsNullOrEmpty(i_Language) && lang.TwoLetterISOLanguageName.Equals(i_Language))
                            defaultIndex = index;
                        ++index;
                    }
                }
                this.languageSelector.SelectedIndex = defaultIndex;
            }
            else
            {
                this.tableLayoutPanel1.Controls.Remove(this.languageSelector);
                this.applyInstallerSkin();
            }
        }

        /// <summary>
        /// Switches the culture and rebuilds all language-dependent content, including the language
        /// code in the welcome HTML.
        /// </summary>
        private void languageSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            IxneviaInstaller.CurrentCultureInfo = ((LanguagePair)languageSelector.SelectedItem).CultureInfo;
            applyInstallerSkin();
        }

        /// <summary>
        /// Reapplies the designer resources for the given culture to each control and, recursively,
        /// to its children.
        /// </summary>
        private void ChangeLanguage(System.Globalization.CultureInfo lang, System.Windows.Forms.Control.ControlCollection i_ControlCollection)
        {
            foreach (Control ctl in i_ControlCollection)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(InstallerWindow));
                resources.ApplyResources(ctl, ctl.Name, lang);
                ChangeLanguage(lang, ctl.Controls);
            }
        }
        #endregion Language

        /// <summary>
        /// this function takes care of setting control property values thread safe
        /// </summary>
        /// <param name="control">the control to alter</param>
        /// <param name="propertyName">the property name to alter</param>
        /// <param name="propertyValue">the property value to assign</param>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {

            // From another thread, the call re-enters itself on the control's thread through
            // Invoke.
            if (control.InvokeRequired)
            {
                control.Invoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
            }

            else
            {
                // The property is set by name through reflection, so a wrong name or value type
                // fails only at run time.
                control.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, control, new object[] { propertyValue });
            }
        }

        /// <summary>
        /// Matches SetControlPropertyThreadSafe's signature so the method can be passed to Invoke.
        /// </summary>
        private delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);
     
        public void LogInfo(string i_LogLine)
        {
            s_Logger.LogInfo(i_LogLine);
        }

        #region Designer

        /// <summary>
        /// Holds the two tooltips so that Dispose releases them.
        /// </summary>
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private FolderBrowserDialog folderBrowserDialog;
        private Label lblProgress;
        private Button btnAgree;
        private Button btnCancel;
        private Button btnOptions;
        private ProgressBar progressBar;
        private Label lblFinished;
        private ToolTip DownloadingToolTip;
        private Label lblStatusMessage;
        private Panel panelTopContainer;
        private WebBrowser webBrowser;
        private ComboBox languageSelector;
        private Button btnFinish;
        private ToolTip optionsBtnToolTip;

        /// <summary>
        /// Disposes the designer container, and with it both tooltips, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed 510 by 345 client layout, held in place by equal minimum and maximum
        /// window sizes. It is a 4-column, 3-row table: the first row (287 px) holds
        /// panelTopContainer with the browser across all columns, the second row (40 px) holds
        /// Options, the language selector, Agree and Cancel, and the third row is 8 px. Column 2
        /// takes all remaining width. btnFinish, progressBar, lblProgress and lblFinished are
        /// created here but only placed in the table later by the layout-switching methods.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InstallerWindow));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panelTopContainer = new Panel();
            this.webBrowser = new WebBrowser();
            this.btnAgree = new Button();
            this.btnCancel = new Button();
            this.btnOptions = new Button();
            this.languageSelector = new ComboBox();
            this.btnFinish = new Button();
            this.lblStatusMessage = new Label();
            this.lblProgress = new Label();
            this.lblFinished = new Label();
            this.progressBar = new ProgressBar();
            this.folderBrowserDialog = new FolderBrowserDialog();
            this.DownloadingToolTip = new ToolTip(this.components);
            this.optionsBtnToolTip = new ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.panelTopContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.BackColor = Color.Silver;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.panelTopContainer, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnAgree, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnCancel, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnOptions, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.languageSelector, 1, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(3, 4, 3, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 287F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 8F));
            this.tableLayoutPanel1.Size = new Size(510, 345);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelTopContainer
            // 
            this.panelTopContainer.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.panelTopContainer, 4);
            this.panelTopContainer.Controls.Add(this.webBrowser);
            this.panelTopContainer.Dock = DockStyle.Fill;
            this.panelTopContainer.Location = new Point(0, 0);
            this.panelTopContainer.Margin = new Padding(0);
            this.panelTopContainer.Name = "panelTopContainer";
            this.panelTopContainer.Size = new Size(510, 287);
            this.panelTopContainer.TabIndex = 7;
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new Point(0, 0);
            this.webBrowser.Margin = new Padding(0);
            this.webBrowser.MinimumSize = new Size(22, 25);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new Size(510, 287);
            this.webBrowser.TabIndex = 0;
            // 
            // btnAgree
            // 
            this.btnAgree.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnAgree.AutoSize = true;
            this.btnAgree.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnAgree.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.btnAgree.ImeMode = ImeMode.NoControl;
            this.btnAgree.Location = new Point(314, 303);
            this.btnAgree.Margin = new Padding(0, 0, 18, 0);
            this.btnAgree.MinimumSize = new Size(86, 24);
            this.btnAgree.Name = "btnAgree";
            this.btnAgree.Size = new Size(86, 24);
            this.btnAgree.TabIndex = 1;
            this.btnAgree.Text = ObroLor.Common.btnAgree_DefaultText;
            this.btnAgree.UseVisualStyleBackColor = true;
            this.btnAgree.Click += new EventHandler(this.btnAgree_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.AutoSize = true;
            this.btnCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnCancel.ImeMode = ImeMode.NoControl;
            this.btnCancel.Location = new Point(418, 303);
            this.btnCancel.Margin = new Padding(0, 0, 18, 0);
            this.btnCancel.MinimumSize = new Size(74, 24);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(74, 24);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOptions.Image = GarleTro.Properties.Resources.OptionsIcon;
            this.btnOptions.ImeMode = ImeMode.NoControl;
            this.btnOptions.Location = new Point(18, 303);
            this.btnOptions.Margin = new Padding(18, 0, 0, 0);
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new Size(24, 24);
            this.btnOptions.TabIndex = 10;
            this.btnOptions.UseVisualStyleBackColor = true;
            this.btnOptions.Click += new EventHandler(this.btnOptions_Click);
            // 
            // languageSelector
            // 
            this.languageSelector.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.languageSelector.CausesValidation = false;
            this.languageSelector.DropDownStyle = ComboBoxStyle.DropDownList;
            this.languageSelector.DropDownWidth = 86;
            this.languageSelector.FlatStyle = FlatStyle.System;
            this.languageSelector.FormattingEnabled = true;
            this.languageSelector.Location = new Point(60, 305);
            this.languageSelector.Margin = new Padding(18, 4, 3, 1);
            this.languageSelector.Name = "languageSelector";
            this.languageSelector.Size = new Size(103, 21);
            this.languageSelector.Sorted = true;
            this.languageSelector.TabIndex = 11;
            this.languageSelector.SelectedIndexChanged += new EventHandler(this.languageSelector_SelectedIndexChanged);
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnFinish.ImeMode = ImeMode.NoControl;
            this.btnFinish.Location = new Point(300, 313);
            this.btnFinish.Margin = new Padding(0, 0, 16, 0);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new Size(75, 24);
            this.btnFinish.TabIndex = 12;
            this.btnFinish.Text = "Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new EventHandler(this.btnFinish_Click);
            // 
            // lblStatusMessage
            // 
            this.lblStatusMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatusMessage.AutoSize = true;
            this.lblStatusMessage.Font = new Font("Microsoft Sans Serif", 9F);
            this.lblStatusMessage.ForeColor = Color.Black;
            this.lblStatusMessage.Location = new Point(97, 307);
            this.lblStatusMessage.Margin = new Padding(3, 0, 3, 5);
            this.lblStatusMessage.Name = "lblStatusMessage";
            this.lblStatusMessage.Size = new Size(205, 15);
            this.lblStatusMessage.TabIndex = 11;
            this.lblStatusMessage.Text = "Initializing Installer...";
            this.lblStatusMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.Font = new Font("Microsoft Sans Serif", 6.75F);
            this.lblProgress.ImeMode = ImeMode.NoControl;
            this.lblProgress.Location = new Point(16, 327);
            this.lblProgress.Margin = new Padding(16, 0, 0, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new Size(64, 12);
            this.lblProgress.TabIndex = 11;
            this.lblProgress.Text = "Installing {0}";
            // 
            // lblFinished
            // 
            this.lblFinished.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblFinished.AutoSize = true;
            this.lblFinished.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.lblFinished.ForeColor = Color.Black;
            this.lblFinished.Location = new Point(121, 293);
            this.lblFinished.Margin = new Padding(9, 0, 3, 6);
            this.lblFinished.Name = "lblFinished";
            this.lblFinished.Size = new Size(112, 26);
            this.lblFinished.TabIndex = 11;
            // 
            // progressBar
            // 
            this.progressBar.Dock = DockStyle.Bottom;
            this.progressBar.ImeMode = ImeMode.NoControl;
            this.progressBar.Location = new Point(128, 303);
            this.progressBar.Margin = new Padding(16, 0, 10, 1);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(161, 21);
            this.progressBar.TabIndex = 4;
            // 
            // InstallerWindow
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.AntiqueWhite;
            this.ClientSize = new Size(510, 345);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(516, 373);
            this.MinimumSize = new Size(516, 373);
            this.Name = "InstallerWindow";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "{0} installer";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panelTopContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
