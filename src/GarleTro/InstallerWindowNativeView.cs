/*
 * Runs a Windows Forms installer window that shows HTML pages in an embedded browser and drives an
 * IxneviaInstaller through initialization, setup download, installation and finish. The
 * constructor builds the installer from the options and subscribes to its state and
 * download-progress events. It then replays the installer's current state through the same state
 * handler. Handlers may run off the UI thread, so they marshal through panelTopContainer.Invoke or
 * SetControlPropertyThreadSafe. Depending on progress, they rebuild the bottom row of
 * tableLayoutPanel1 as Agree/Cancel buttons, a progress bar with label, or a Finish button. Every
 * close passes through OnClosing, which either asks for confirmation or, once
 * m_InstallerCanExitsFreely is set, reports the exit reason and finish type and lets the form go.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using GarleTro.OWCommandLine;
using GarleTro.Culture;
using GarleTro.Enums;
using GarleTro.Helpers;
using ObroLor;

namespace GarleTro
{
    public class InstallerWindowNativeView : Form
    {
        public bool IxneviaIsAlreadyInstalled { get; set; }
        /// <summary>
        /// Window message value tested in WndProc; during a silent install, receiving it asks
        /// Program to open the installer window.
        /// </summary>
        public const uint WM_USER = 0x0400;
        private const string k_InstallerServerHtml = "http://www.installer-vendor.example/installer/March_2012/InstallerServerPage.html?pid={0}&langid={1}&state={2}";
        /// <summary>
        /// Starts as Empty; each outcome path overwrites it, and OnClosing fills in
        /// CancelledBeforeDownload only while it is still empty, so exitSequence reports the most
        /// recent reason.
        /// </summary>
        private GarleTro.Enums.ExitReason m_ExitReason = GarleTro.Enums.ExitReason.Empty;
        /// <summary>
        /// Exposed to page script as webBrowser.ObjectForScripting; its events re-enable the Agree
        /// button and forward the inner-frame-loaded signal back into the page.
        /// </summary>
        private JSHandler m_jsHandler = new JSHandler();
        private OptionsPage panelOptions;
        private string m_WelcomeHtmlFile;
        /// <summary>
        /// m_InstallerCanExitsFreely lets OnClosing skip the exit confirmation; m_OptionsScreenIsOn
        /// records whether panelOptions currently replaces webBrowser inside panelTopContainer.
        /// </summary>
        private bool m_InstallerCanExitsFreely, m_OptionsScreen_WhiteBackground, m_OptionsScreenIsOn;
        /// <summary>
        /// Click counter for MiniSTP mode, cycling 1, 2, 3 and back to 0.
        /// </summary>
        private int webBrowserState;
        /// <summary>
        /// Last page shown during download, kept so the same page is not navigated again on every
        /// progress tick.
        /// </summary>
        private string currentProgressPage;
        /// <summary>
        /// Error recorded while the install is silent, shown later by ShowFromTray and then reset
        /// to NoError.
        /// </summary>
        internal Enums.eInstallerErrorCode LastInstallerErrorCode;
        /// <summary>
        /// Maps each control to its first-seen font, so fixFontSizeAccordingToDPI starts every call
        /// from the original size instead of shrinking an already shrunk font.
        /// </summary>
        private Dictionary<Control, Font> m_ControlsOriginalFonts = new Dictionary<Control, Font>();
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private Options _options;
        internal IxneviaInstaller Installer;

        public InstallerWindowNativeView(Options options)
        {
            // The installer is built from the same Options instance the form keeps, and its two
            // events are wired before any controls exist.
            _options = options;
            Installer = new IxneviaInstaller(_options);
            Installer.InstallerStateChanged += m_IxneviaInstaller_InstallerStateChanged;
            Installer.FileDownloadProgressChanged += IxneviaInstallerObj_FileDownloadProgressChanged;
            LogInfo("Initializing Native Installer Window");
            // Creates the controls; OptionsPage receives this form and the target-path setup
            // delegates to it, so both must come after this call.
            InitializeComponent();
            panelOptions = new OptionsPage(this);
            initIxneviaTargetPath();
            m_jsHandler.EnableContinueButtonsEvent += m_jsHandler_EnableContinueButtonsEvent;
            m_jsHandler.DoneLoadingInnerFrame += m_jsHandler_DoneLoadingInnerFrame;
            webBrowser.ObjectForScripting = m_jsHandler;
            // With more than one localization language, setting SelectedIndex raises
            // SelectedIndexChanged, which applies the skin; with one language or none, the skin is
            // applied directly, so both branches end in applyInstallerSkin.
            initLanguageSelector(_options.TaggedData.Language);

            if (m_OptionsScreen_WhiteBackground)
                panelOptions.initWhiteOptionsScreen();

            // The DPI comes back as a string, and any value other than "96" shrinks both buttons
            // by 2 points, e.g. 8.25pt becomes 6.25pt.
            if (OSInfoHelper.GetSystemDPI() != "96")
            {
                btnAgree.Font = new Font(btnAgree.Font.FontFamily, btnAgree.Font.Size - 2F);
                btnCancel.Font = new Font(btnCancel.Font.FontFamily, btnCancel.Font.Size - 2F);
                panelOptions.fixDPIIssues2();
            }

            // The click handler that steps through pages is attached only in MiniSTP mode.
            if (_options.MiniSTP)
                tableLayoutPanel1.Click += tableLayoutPanel1_Click;

            // Replays the installer's current state once, so the UI matches a state reached before
            // the form subscribed or was shown.
            InstallerStateChangedEventArgs eventArgs = new InstallerStateChangedEventArgs()
            {
                InstallerState = Installer.InstallerState
            };
            try
            {
                // Invoke needs a window handle; while the form has none yet, it throws and the
                // catch runs the handler directly on the current thread, logging anything that
                // fails there.
                panelTopContainer.Invoke(new Action(() =>
                {
                    m_IxneviaInstaller_InstallerStateChanged(null, eventArgs);
                }));
            }
            catch
            {
                try
                {
                    m_IxneviaInstaller_InstallerStateChanged(null, eventArgs);
                }
                catch (Exception exc)
                {
                    s_Logger.LogErrorEx("InstallerStateChanged ctor error:", exc);
                }
            }
        }

        /// <summary>
        /// Offline and silent installs hide and minimize the window before initialization starts;
        /// installIxneviaSetupCallback receives the final installation result.
        /// </summary>
        public void StartInstallProcess()
        {
            if (Installer.OfflineInstaller || Installer.IsStartedAsSilentInstall)
            {
                this.ShowInTaskbar = false;
                this.Visible = false;
                this.WindowState = FormWindowState.Minimized;
            }
            Installer.InitializeInstaller(new InstallIxneviaSetupCallback(installIxneviaSetupCallback));
        }

        /// <summary>
        /// Checks that the cache folder is writable before writing the page images into it; on
        /// failure, it shows the permission error, records the exit, and closes.
        /// </summary>
        private void initInstallerSkin()
        {
            LogInfo("Init Installer Skins");
            string localTemporaryPath = IxneviaInstaller.IxneviaInstallerCacheFolder;
            try
            {
                if (!IxneviaInstaller.HasWriteAccessToFolder(localTemporaryPath))
                {
                    MessageBoxWindowNative.OpenErrorWindowAsync(Enums.eInstallerErrorCode.LocalAppDataWritePermissionsError, panelTopContainer, Installer);
                    m_ExitReason = Enums.ExitReason.LocalAppDataWritePermissionsError;
                    Installer.FinishType = eInstallerFinishTypes.NoAppDataWritePermission;
                    Installer.Analytics.InstallerExit(m_ExitReason);
                    m_InstallerCanExitsFreely = true;
                    // m_InstallerCanExitsFreely is set just before, so OnClosing skips the
                    // confirmation and goes straight to the exit sequence.
                    Close();
                    return;
                }
                saveResourcesToDisk(Resources_0.ResourceManager);
                panelOptions.BackgroundImage = Resources_0.OptionsBackground_0;
                Icon = ObroLor.Resources_0.IconTrayIxnevia_32Bit_16_32_48;
            }
            catch (Exception ex)
            {
                // Any failure while writing images or loading the background and icon is passed to
                // the installer's exception handler, and the window stays open.
                IxneviaInstaller.CatchException("Unable to write default installer html to temporary folder", ex);
            }
        }

        /// <summary>
        /// Writes the bitmaps that the welcome HTML references into the cache folder, each named
        /// after its resource with the suffix 0, e.g. WelcomeBackground_0.jpg and preloader_0.gif.
        /// </summary>
        private void saveResourcesToDisk(ResourceManager i_ResourceManager)
        {
            string localTemporaryPath = IxneviaInstaller.IxneviaInstallerCacheFolder;
            if (i_ResourceManager.GetObject("WelcomeBackground_" + 0) is Bitmap)
                (i_ResourceManager.GetObject("WelcomeBackground_" + 0) as Bitmap).Save(Path.Combine(localTemporaryPath, "WelcomeBackground_" + 0 + ".jpg"));
            if (i_ResourceManager.GetObject("preloader_" + 0) != null)
                if (i_ResourceManager.GetObject("preloader_" + 0) is Bitmap)
                    (i_ResourceManager.GetObject("preloader_" + 0) as Bitmap).Save(Path.Combine(localTemporaryPath, "preloader_" + 0 + ".gif"));
            if (i_ResourceManager.GetObject("WelcomeTextHeader_" + 0 + "_en") != null)
                if (i_ResourceManager.GetObject("WelcomeTextHeader_" + 0 + "_en") is Bitmap)
                {
                    (i_ResourceManager.GetObject("WelcomeTextHeader_" + 0 + "_en") as Bitmap).Save(Path.Combine(localTemporaryPath, "WelcomeTextHeader_" + 0 + "_en.png"));
                    // Writes one header image for each localization language; a language without
                    // its own resource gets a copy of the English bitmap, e.g. "de" with no
                    // WelcomeTextHeader_0_de resource still produces WelcomeTextHeader_0_de.png.
                    foreach (string language in IxneviaInstaller.LocalizationLanguages)
                        trySaveLocalizedResource(i_ResourceManager, "WelcomeTextHeader_" + 0.ToString() + "_" + language, i_ResourceManager.GetObject("WelcomeTextHeader_" + 0 + "_en") as Bitmap, localTemporaryPath);
                }
        }

        /// <summary>
        /// Saves the named resource as &lt;name&gt;.png when it is a Bitmap; otherwise it saves the
        /// fallback bitmap under that name.
        /// </summary>
        private void trySaveLocalizedResource(ResourceManager i_ResourceManager, string i_ResourceName, Bitmap WelcomeTextHeader_en, string i_TemporaryFolder)
        {
            if (i_ResourceManager.GetObject(i_ResourceName) is Bitmap)
                (i_ResourceManager.GetObject(i_ResourceName) as Bitmap).Save(Path.Combine(i_TemporaryFolder, i_ResourceName + ".png"));
            else
                WelcomeTextHeader_en.Save(Path.Combine(i_TemporaryFolder, i_ResourceName + ".png"));
        }

        private void initIxneviaTargetPath()
        {
            panelOptions.initIxneviaTargetPath();
        }

        /// <summary>
        /// Whatever the message, it is passed on to base.WndProc, so normal window handling
        /// continues.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_USER)
            {
                if (Installer != null && Installer.IsSilentInstall)
                    Program.OpenIxneviaInstallerWindow();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Reads MainPageUrl from InstallInfoResult, so it relies on initialization having produced
        /// that result before the first click.
        /// </summary>
        private void tableLayoutPanel1_Click(object sender, EventArgs e)
        {
            if(_options.MiniSTP)
            {
                // In MiniSTP mode each click on the panel steps through the pages: click 1 shows
                // progress, click 2 shows progress-ixnevia, click 3 shows finish and resets the
                // counter to 0.
                webBrowserState++;
                if (webBrowserState == 1)
                    webBrowser.Navigate(this.generateInstallerHtmlServerUrl(Installer.InstallInfoResult.MainPageUrl, "progress"));
                else if (webBrowserState == 2)
                    webBrowser.Navigate(this.generateInstallerHtmlServerUrl(Installer.InstallInfoResult.MainPageUrl, "progress-ixnevia"));
                else if (webBrowserState > 2)
                {
                    webBrowserState = 0;
                    webBrowser.Navigate(this.generateInstallerHtmlServerUrl(Installer.InstallInfoResult.MainPageUrl, "finish"));
                }
            }
        }

        /// <summary>
        /// Copies the user's choices from the options panel into the installer's global parameters
        /// on the UI thread, then starts installation with the same result callback used by
        /// StartInstallProcess.
        /// </summary>
        private void downloadSetup()
        {
            panelTopContainer.Invoke(new Action(() =>
                {
                    Installer.GlobalParamters.TargetPath = panelOptions.TargetPath;
                    Installer.GlobalParamters.LaunchOnWindowsStarts = panelOptions.ShouldLaunchWhenWindowsStarts;
                    Installer.GlobalParamters.CreateIxneviaDesktopShortcut = panelOptions.ShouldCreateDesktopShortcut;
                    Installer.GlobalParamters.CleanPreviousSettings = panelOptions.ShouldCleanBeforeInstallation;
                    Installer.StartInstallationProcess(new InstallIxneviaSetupCallback(installIxneviaSetupCallback));
                }));
        }

        /// <summary>
        /// Download errors are routed into the same paths as installation errors: extraction and
        /// checksum failures become installIxneviaSetupCallback results, and download errors end in
        /// downloadFailed. Other download states are ignored.
        /// </summary>
        private void IxneviaInstallerObj_FileDownloadProgressChanged(object sender, FileDownloadProgressEventArgs e)
        {
            switch (e.DownloadState)
            {
                case Enums.eDownloadState.Downloading:
                    setupDownloadProgressChanged(e);
                    break;
                case Enums.eDownloadState.ErrorDownloading:
                    if (e.Message != null)
                    {
                        // A server message replaces any earlier FinishTypeInfo, so that it is
                        // reported with the DownloadFailed finish type.
                        Installer.FinishTypeInfo = new Dictionary<string, string>();
                        Installer.FinishTypeInfo.Add("Message", e.Message);
                    }
                    downloadFailed();
                    break;
                case Enums.eDownloadState.ErrorExtracting:
                    installIxneviaSetupCallback(eIxneviaInstallationResult.SetupExtractError);
                    break;
                case Enums.eDownloadState.ErrorCheckSum:
                    installIxneviaSetupCallback(eIxneviaInstallationResult.SetupCheckSumError);
                    break;
            }
        }

        private void setupDownloadProgressChanged(FileDownloadProgressEventArgs e)
        {
            if (panelTopContainer != null)
            {
                try
                {
                    panelTopContainer.Invoke(new Action(() =>
                        {
                            // On the first progress event, the bar switches from marquee to
                            // continuous, and the file URL becomes the tooltip of both the label
                            // and the bar.
                            if (e.FileDownloadProgress.FirstTimeProgressChanged)
                            {
                                progressBar.Style = ProgressBarStyle.Continuous;
                                DownloadingToolTip.SetToolTip(lblProgress, "Downloading File: " + e.FileDownloadProgress.FileUrl);
                                DownloadingToolTip.SetToolTip(progressBar, "Downloading File: " + e.FileDownloadProgress.FileUrl);
                            }
                            progressBar.Value = e.FileDownloadProgress.ProgressPercentage;
                            // The localized format receives megabytes received, total megabytes
                            // and the average rate, in that order.
                            lblProgress.Text = string.Format(Common.lbl_Progress_Downloading, e.FileDownloadProgress.MegaBytesReceived,
                                                             e.FileDownloadProgress.TotalMegaBytesToReceive,
                                                             e.FileDownloadProgress.AverageDownloadRate);
                            bool shouldNavigateToPage = false;
                            // Walks MainPageData from the last entry back and takes the first one
                            // whose FromProgress is not above the current percentage, so entries
                            // are expected in ascending FromProgress; e.g. with 0, 40 and 80 at
                            // 55%, index 2 fails, index 1 matches, and its page is chosen.
                            for (int i = Installer.InstallInfoResult.MainPageData.Count - 1; i >= 0; i--)
                            {
                                if (e.FileDownloadProgress.ProgressPercentage >= Installer.InstallInfoResult.MainPageData[i].FromProgress)
                                {
                                    string pageUrl = Installer.InstallInfoResult.MainPageData[i].Page;
                                    // A page equal to the one already shown stops the search
                                    // without navigating; if no entry matches, e.g. when the
                                    // lowest FromProgress is 10 and progress is 5, nothing changes
                                    // either.
                                    if (currentProgressPage == pageUrl)
                                        break;
                                    currentProgressPage = pageUrl;
                                    shouldNavigateToPage = true;
                                    break;
                                }
                            }
                            if (shouldNavigateToPage)
                                webBrowser.Navigate(new Uri(generateInstallerHtmlServerUrl(currentProgressPage, "progress")));
                        }));
                }
                catch (Exception e1)
                {
                    // Failures inside the marshalled update, including Invoke on a form that is
                    // closing, are logged and the tick is dropped.
                    LogInfo("Unable to update download progress: " + e1);
                }
            }
        }

        /// <summary>
        /// Records the failure as the exit reason and finish type before showing the
        /// server-connection error, then restores the pre-install buttons.
        /// </summary>
        private void downloadFailed()
        {
            m_ExitReason = ExitReason.DownloadFailed;
            Installer.FinishType = eInstallerFinishTypes.DownloadFailed;
            openErrorMessageAsync(Enums.eInstallerErrorCode.ServerConnectionError);
            ResetInstallerButtons();
        }

        /// <summary>
        /// Maps each installation result to an exit reason, a finish type, an error dialog and a
        /// button layout; results not listed here leave the UI unchanged.
        /// </summary>
        private void installIxneviaSetupCallback(eIxneviaInstallationResult i_InstallationResult)
        {
            LogInfo("Installation result: " + i_InstallationResult.ToString());
            switch (i_InstallationResult)
            {
                case eIxneviaInstallationResult.InstalledSuccesfully:
                    LogInfo("Ixnevia installed successfully...");
                    onIxneviaSuccessfullyInstalled();
                    // Sets the free-exit flag after the finish page is requested, so a later close
                    // reports success without asking.
                    installerIsReadyToExit();
                    setInstallerButtonsToFinishState();
                    break;

                // Timeout, failure and fatal error share one path and the same general
                // installation error.
                case eIxneviaInstallationResult.InstallationTimedout:
                case eIxneviaInstallationResult.InstallationFailed:
                case eIxneviaInstallationResult.InstallationFatalError:
                    LogInfo("Ixnevia installation failed.");
                    m_ExitReason = ExitReason.InstallationFailed;
                    Installer.FinishType = eInstallerFinishTypes.InstallFailed;
                    openErrorMessageAsync(Enums.eInstallerErrorCode.GeneralInstallationError);
                    ResetInstallerButtons();
                    break;

                // Only the buttons are reset here; the exit reason and finish type keep their
                // previous values.
                case eIxneviaInstallationResult.InstallationCancelledIxneviaIsRunning:
                    LogInfo("User didn't close ixnevia process before installation.");
                    ResetInstallerButtons();
                    break;
                // Extract and checksum errors also send an exit-code string to analytics before
                // showing the general error.
                case eIxneviaInstallationResult.SetupExtractError:
                    LogInfo("Could not extract setup 7z file");
                    Installer.Analytics.InstallerExitCode("Setup Exit Code: Extract error");
                    m_ExitReason = ExitReason.SetupExtractError;
                    Installer.FinishType = eInstallerFinishTypes.SetupExtractError;
                    openErrorMessageAsync(Enums.eInstallerErrorCode.GeneralInstallationError);
                    ResetInstallerButtons();
                    break;
                case eIxneviaInstallationResult.SetupCheckSumError:
                    LogInfo("Download Setup does not match the server Setup checksum.");
                    Installer.Analytics.InstallerExitCode("Setup Exit Code: Checksum error");
                    m_ExitReason = ExitReason.ChecksumError;
                    Installer.FinishType = eInstallerFinishTypes.ChecksumError;
                    openErrorMessageAsync(Enums.eInstallerErrorCode.GeneralInstallationError);
                    ResetInstallerButtons();
                    break;
            }
        }

        private void installerIsReadyToExit()
        {
            m_ExitReason = ExitReason.InstalledSuccessfully;
            Installer.FinishType = eInstallerFinishTypes.InstalledSuccesfully;
            m_InstallerCanExitsFreely = true;
        }

        /// <summary>
        /// Navigates to the finish page when InstallInfoResult exists; any exception from
        /// navigation is swallowed, so the finish state is still applied by the caller.
        /// </summary>
        private void onIxneviaSuccessfullyInstalled()
        {
            m_ExitReason = ExitReason.InstalledSuccessfully;
            Installer.FinishType = eInstallerFinishTypes.InstalledSuccesfully;
            try
            {
                if (Installer.InstallInfoResult != null)
                    webBrowser.Navigate(generateInstallerHtmlServerUrl(Installer.InstallInfoResult.MainPageUrl, "finish"));
            }
            catch { }
        }

        /// <summary>
        /// Handles installer state changes, which may arrive on any thread; UI changes go through
        /// Invoke or SetControlPropertyThreadSafe.
        /// </summary>
        private void m_IxneviaInstaller_InstallerStateChanged(object sender, InstallerStateChangedEventArgs e)
        {
            switch (e.InstallerState)
            {
                case eInstallerState.FetchingSetupLink:
                    SetControlPropertyThreadSafe(btnAgree, "Enabled", false);
                    panelTopContainer.Invoke(new Action(() =>
                       {
                           DownloadingToolTip.SetToolTip(tableLayoutPanel1, "");
                           lblProgress.Text = Common.lbl_Progress_Initializing;
                       }));
                    break;
                case eInstallerState.Initialized:
                    panelTopContainer.Invoke(new Action(() =>
                        {
                            // A non-empty installed version triggers the already-installed dialog
                            // unless Compare returns -1 or the install is silent; the dialog's
                            // answer decides whether to continue.
                            string clientVersion = Installer.CurrentlyInstalledVersion();
                            int result = VersionUtil.Compare(clientVersion, Installer.SetupVersion);
                            bool isOk = true;
                            if (!string.IsNullOrEmpty(clientVersion) && result != -1 && !Installer.IsSilentInstall)
                            {
                                isOk = openErrorMessage(Enums.eInstallerErrorCode.IxneviaAlreadyInstalledError);
                                LogInfo("Another version of this product is already installed: " + clientVersion);
                            }
                            if (isOk)
                            {
                                // downloadSetup calls Invoke again, but this lambda already runs
                                // on the UI thread, so that inner call runs inline before the GUI
                                // switches to download mode.
                                downloadSetup();
                                switchInstallerGUIToDownloadMode();
                            }
                            else
                            {
                                // Declining returns the installer to Idle and restores the
                                // pre-install buttons and welcome page.
                                Installer.InstallerState = eInstallerState.Idle;
                                ResetInstallerButtons();
                            }
                        }));
                    break;
                case eInstallerState.ErrorState:
                    openErrorMessageAsync(Enums.eInstallerErrorCode.ServerConnectionError);
                    ResetInstallerButtons();
                    break;
                case eInstallerState.DownloadingSetup:
                    webBrowser.Navigate(generateInstallerHtmlServerUrl(Installer.InstallInfoResult.MainPageUrl, "progress"));
                    break;
                case eInstallerState.SetupReadyForInstall:
                    // Starts installing without retry; if the installer calls the delegate with a
                    // running client process, the user is asked to close it and installing starts
                    // again with true and no delegate.
                    Installer.StartInstallingState(false,
                                                   delegate(Process ixneviaClientProcess)
                                                       {
                                                           MessageBoxWindowNative.OpenCloseIxneviaMessage_OMT(
                                                               ref ixneviaClientProcess);
                                                           Installer.StartInstallingState(true, null);
                                                       });
                    break;
                case eInstallerState.Installing:
                    SetControlPropertyThreadSafe(progressBar, "Style", ProgressBarStyle.Marquee);
                    SetControlPropertyThreadSafe(lblProgress, "Text", String.Format(Common.lblProgress_Installing, "Ixnevia"));
                    break;
                // For .NET-based setups, prerequisites are checked before the post-installation
                // state starts.
                case eInstallerState.SetupInstalled:
                    if (Installer.IsdotNetSetup)
                        CheckForPrerequisite();
                    Installer.StartPostInstallationState();
                    break;
            }
        }

        /// <summary>
        /// Treats a lost connection like a server connection error: error dialog, then buttons
        /// reset.
        /// </summary>
        private void InternetConnectionHelper_InternetConnectionChanged(object sender, InternetConnectionChangedEventArgs e)
        {
            if (!e.ConnecetedToTheInternet)
            {
                openErrorMessageAsync(Enums.eInstallerErrorCode.ServerConnectionError);
                ResetInstallerButtons();
            }
        }

        /// <summary>
        /// Without the free-exit flag, a close goes ahead only if no installation is in progress,
        /// the install is not silent, and the user confirms the exit dialog; otherwise it is
        /// cancelled. This means silent error paths must set the flag before calling Close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!m_InstallerCanExitsFreely)
            {
                if (!Installer.IxneviaInstallationIsInProgress && !Installer.IsSilentInstall && openErrorMessage(Enums.eInstallerErrorCode.ExitBeforeInstallationCompletedError))
                {
                    // Keeps a reason set earlier, e.g. CancelledAfterStartingDownload set when
                    // downloading began.
                    if (m_ExitReason.IsEmpty())
                    {
                        m_ExitReason = ExitReason.CancelledBeforeDownload;
                        Installer.FinishType = eInstallerFinishTypes.CancelBeforDownload;
                    }
                    exitSequence();
                    base.OnClosing(e);
                }
                else
                    e.Cancel = true;
            }
            else
            {
                Installer.Analytics.ExitClicked(null);
                exitSequence();
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// Unsubscribes from download progress so late events no longer update the closing form,
        /// reports the exit reason, and hides the window before the blocking wait.
        /// </summary>
        private void exitSequence()
        {
            Installer.FileDownloadProgressChanged -= IxneviaInstallerObj_FileDownloadProgressChanged;
            Installer.ExitReporting(m_ExitReason);
            this.Visible = false;
            Thread.Sleep(2000); //2 seconds for reporting
        }

        private void SetReadyButtons(bool isReady)
        {
            btnAgree.Enabled = isReady;
        }

        /// <summary>
        /// Document is null until a page has loaded; otherwise the page's InnerFrameLoaded script
        /// function is called.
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

        /// <summary>
        /// Marks success and closes on the UI thread; because the free-exit flag is set, OnClosing
        /// reports InstalledSuccessfully without asking.
        /// </summary>
        internal void Exit()
        {
            panelTopContainer.Invoke(new Action(() =>
                {
                    installerIsReadyToExit();
                    Close();
                }));
        }

        /// <summary>
        /// Runs at start and again on every language change; images are written to the cache before
        /// the welcome HTML that references them is loaded, then localized texts are reapplied.
        /// </summary>
        private void applyInstallerSkin()
        {
            LogInfo("Init Installer Texts");
            initInstallerSkin();
            initInstallerBrowser();
            Text = Common.windgarleTro_WindowTitle;
            panelOptions.applyInstallerSkin();
            btnCancel.Text = Common.btnCancel_DefaultText;
            btnAgree.Text = Common.btnAgree_DefaultText;

            if (OSInfoHelper.GetSystemDPI() != "96")
                panelOptions.fixDPIIssues();
            optionsBtnToolTip.SetToolTip(btnOptions, Common.toolTip_BtnOptions);
            panelOptions.SetBrowseButtonText(Common.btnBrowse);
            if (_options.DebugErrorWindows)
                openAllErrorWindowsForDebuging();
        }

        /// <summary>
        /// Shrinks a control's font one point at a time until the first 1/n of its text fits in the
        /// given width, with n lines. i_NumberOfLines must be at least 1 because it divides the
        /// text length, and empty text never enters the loop.
        /// </summary>
        internal void fixFontSizeAccordingToDPI(Control i_Control, int i_MaximumWidth, int i_NumberOfLines)
        {
            if (m_ControlsOriginalFonts.ContainsKey(i_Control))
                i_Control.Font = m_ControlsOriginalFonts[i_Control];
            else
                m_ControlsOriginalFonts.Add(i_Control, i_Control.Font);
            int numOfLetters = i_Control.Text.Length / i_NumberOfLines;
            string s = i_Control.Text.Substring(0, numOfLetters);
            using (Graphics graphics = this.CreateGraphics())
            {
                SizeF m = graphics.MeasureString(s, i_Control.Font, new SizeF(this.Width, i_Control.Height));
                int i = 0;
                while ((int)m.Width > i_MaximumWidth)
                {
                    // When more than one line is allowed and the measured height is below one
                    // line's share of the control, the line count grows and a shorter prefix is
                    // measured; e.g. 60 characters go from a 30-character prefix at 2 lines to 20
                    // at 3.
                    if (i_NumberOfLines > 1 && m.Height < i_Control.Height / i_NumberOfLines)
                    {
                        i_NumberOfLines++;
                        numOfLetters = i_Control.Text.Length / i_NumberOfLines;
                        s = i_Control.Text.Substring(0, numOfLetters);
                    }
                    i++;
                    i_Control.Font = new System.Drawing.Font(i_Control.Font.FontFamily, i_Control.Font.Size - 1f);
                    m = graphics.MeasureString(s, i_Control.Font, new SizeF(this.Width, i_Control.Height));
                    // Stops after six reductions, e.g. 8.25pt can drop to at most 2.25pt, so very
                    // long text can still overflow.
                    if (i > 5)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the welcome page from the HTML template in resources by replacing its
        /// placeholders and loads it through DocumentText; ResetInstallerButtons also calls it, so
        /// error paths return to this page.
        /// </summary>
        private void initInstallerBrowser()
        {
            LogInfo("Writing welcome HTMLS to localappdata folder");
            LogInfo("Fixing welcome htmls image locations to localappdatapath: " + IxneviaInstaller.IxneviaInstallerCacheFolder);
            try
            {
                m_WelcomeHtmlFile = GarleTro.Properties.Resources.InstallerClientPage.ToString();
                // Backslashes in the cache path become forward slashes before the path is inserted
                // into the HTML.
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%localappdata%", IxneviaInstaller.IxneviaInstallerCacheFolder.Replace('\\', '/'));
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%pid%", "0");
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%langId%", IxneviaInstaller.CurrentCultureInfo.TwoLetterISOLanguageName);
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%EulaLink%", "http://www.installer-vendor.example/legal/#EULA");
                m_WelcomeHtmlFile = m_WelcomeHtmlFile.Replace("%PrivacyLink%", "http://www.installer-vendor.example/legal/#Privacy-policy");

                webBrowser.DocumentText = m_WelcomeHtmlFile;
            }
            catch (Exception ex)
            {
                IxneviaInstaller.CatchException("Exception while parsing welcome html files", ex);
            }
        }

        /// <summary>
        /// Applies to .NET-based setups only; the check also fires when TestDotNet forces it, which
        /// allows the prerequisite path to be exercised.
        /// </summary>
        private void CheckForPrerequisite()
        {
            if(!Installer.IsdotNetSetup)
            {
                LogInfo("CheckForPrerequisite Skip (due to 3.5)");
                return;
            }
            if (!Installer.IsDotNetVersionStandsForPrerequisite() || _options.TestDotNet)
            {
                Installer.Analytics.DotNetMissing(Installer.IsSilentInstall);
                LogInfo("DotNetVersionStandsForPrerequisite error");
                try
                {
                    if (!Installer.IsSilentInstall)
                    {
                        panelTopContainer.Invoke(new Action(() =>
                                                                    {
                                                                        lblProgress.Text = "Installing .NET Framework";
                                                                    }));
                    }
                }
                catch { }
                // In a silent install, this call queues a close on the UI thread, and the .NET
                // installation below is launched before that queued close runs.
                openErrorMessageAsync(Enums.eInstallerErrorCode.DotNetPrerequisitesError);
                if (Installer.IsSilentInstall)
                {
                    Installer.LaunchDotNetInstallation();
                }
            }
        }

        /// <summary>
        /// For a non-.NET setup whose prerequisite check fails, it only shows the error and keeps
        /// the current layout. Otherwise it sets cancellation-after-download as the default exit
        /// reason and turns row 1 into a progress bar with the status label in row 2.
        /// </summary>
        private void switchInstallerGUIToDownloadMode()
        {
            if (!Installer.IsdotNetSetup && !Installer.IsDotNetVersionStandsForPrerequisite())
            {
                LogInfo("DotNetVersionStandsForPrerequisite error");
                openErrorMessageAsync(Enums.eInstallerErrorCode.DotNetPrerequisitesError);
            }
            else
            {
                m_ExitReason = ExitReason.CancelledAfterStartingDownload;
                // Download statistics are attached to FinishTypeInfo only when a download helper
                // with progress already exists.
                if (Installer.SetupDownloadHelper != null && Installer.SetupDownloadHelper.FileDownloadProgress != null)
                {
                    Installer.FinishTypeInfo = new Dictionary<string, string>();
                    Installer.FinishTypeInfo.Add("AverageDownloadRate", Installer.SetupDownloadHelper.FileDownloadProgress.AverageDownloadRate.ToString());
                    Installer.FinishTypeInfo.Add("BytesReceived", Installer.SetupDownloadHelper.FileDownloadProgress.BytesReceived.ToString());
                }
                Installer.FinishType = eInstallerFinishTypes.CancelAfterStartDownload;
                InternetConnectionHelper.StopInternetAdapterConnectionTimer();
                btnAgree.Enabled = false;
                tableLayoutPanel1.Controls.Remove(btnAgree);
                tableLayoutPanel1.Controls.Remove(btnOptions);
                tableLayoutPanel1.Controls.Remove(languageSelector);
                tableLayoutPanel1.Controls.Remove(progressBar);
                tableLayoutPanel1.Controls.Remove(lblProgress);
                tableLayoutPanel1.Controls.Add(progressBar, 0, 1);
                tableLayoutPanel1.SetColumnSpan(this.progressBar, 3);
                this.progressBar.Style = ProgressBarStyle.Marquee;
                tableLayoutPanel1.Controls.Add(lblProgress, 0, 2);
                tableLayoutPanel1.SetColumnSpan(lblProgress, 3);
                this.btnAgree.Enabled = true;
                // The options panel is hidden so the browser is visible for the progress pages.
                if (m_OptionsScreenIsOn)
                    hideOptionsScreen();
            }
        }

        /// <summary>
        /// Replaces row 1 with the success label across columns 0–1 and the Finish button across
        /// columns 2–3, where Agree and Cancel were.
        /// </summary>
        private void setInstallerButtonsToFinishState()
        {
            panelTopContainer.Invoke(new Action(() =>
            {
                tableLayoutPanel1.Controls.Remove(lblProgress);
                tableLayoutPanel1.Controls.Remove(progressBar);
                tableLayoutPanel1.Controls.Remove(lblFinished);
                tableLayoutPanel1.Controls.Remove(btnCancel);

                btnFinish.Text = Common.btnFinish;
                tableLayoutPanel1.Controls.Add(btnFinish, 2, 1);
                tableLayoutPanel1.SetColumnSpan(btnFinish, 2);

                lblFinished.Text = string.Format(Common.lblFinished_Successfully, "Ixnevia");
                tableLayoutPanel1.Controls.Add(lblFinished, 0, 1);
                tableLayoutPanel1.SetColumnSpan(lblFinished, 2);
            }));
        }

        /// <summary>
        /// Reloads the welcome page and restores the designer's row 1: Options in column 0, the
        /// language selector in column 1 only with more than one language, Agree in 2, Cancel in 3.
        /// </summary>
        private void ResetInstallerButtons()
        {
            initInstallerBrowser();
            SetControlPropertyThreadSafe(lblFinished, "Text", "");
            panelTopContainer.Invoke(new Action(() =>
                 {
                     tableLayoutPanel1.Controls.Remove(progressBar);
                     tableLayoutPanel1.Controls.Remove(lblProgress);
                     tableLayoutPanel1.Controls.Add(btnCancel, 3, 1);
                     tableLayoutPanel1.Controls.Add(btnAgree, 2, 1);
                     tableLayoutPanel1.Controls.Add(btnOptions, 0, 1);
                     if (IxneviaInstaller.LocalizationLanguages != null && IxneviaInstaller.LocalizationLanguages.Length > 1)
                         tableLayoutPanel1.Controls.Add(languageSelector, 1, 1);
                     this.btnAgree.Enabled = true;
                 }));
        }

        private void hideOptionsScreen()
        {
            panelTopContainer.Controls.Remove(panelOptions);
            panelTopContainer.Controls.Add(webBrowser);
            optionsBtnToolTip.SetToolTip(btnOptions, Common.toolTip_BtnOptions);
            btnOptions.Image = GarleTro.Properties.Resources.OptionsIcon;
            m_OptionsScreenIsOn = false;
        }

        /// <summary>
        /// Leaves silent mode, then shows any error held during the silent run once and clears it.
        /// </summary>
        public void ShowFromTray()
        {
            Installer.IsSilentInstall = false;
            if (LastInstallerErrorCode != Enums.eInstallerErrorCode.NoError)
            {
                openErrorMessageAsync(LastInstallerErrorCode);
                LastInstallerErrorCode = Enums.eInstallerErrorCode.NoError;
            }
        }

        /// <summary>
        /// Starts initialization only when the installer reports that it is not yet initialized;
        /// SimulateCrash throws first to test crash handling.
        /// </summary>
        internal void btnAgree_Click(object sender, EventArgs e)
        {
            if (_options.SimulateCrash)
                throw new Exception("Simulated Crash");
            if (!Installer.checkInstallerInitializationStatus())
            {
                Installer.Analytics.InstallClicked(null);
                Installer.InitializeInstaller(null);
            }
        }

        /// <summary>
        /// Toggles between the web page and the options panel in the same container, swapping the
        /// button icon and tooltip to match.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (!m_OptionsScreenIsOn)
            {
                panelOptions.Dock = DockStyle.Fill;
                panelTopContainer.Controls.Remove(webBrowser);
                panelTopContainer.Controls.Add(panelOptions);
                optionsBtnToolTip.SetToolTip(btnOptions, Common.toolTip_BtnOptions_AsBack);
                btnOptions.Image = GarleTro.Properties.Resources.OptionsBackIcon;
                m_OptionsScreenIsOn = true;
                Installer.Analytics.SettingsClicked();
            }
            else
                hideOptionsScreen();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            hideOptionsScreen();
        }

        /// <summary>
        /// OnClosing decides whether the close actually happens.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only hides the form after requesting launch; closing is left to the installer's launch
        /// call.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            Installer.Analytics.LaunchButtonClicked();
            Installer.LaunchIxneviaAndCloseInstallerAsync(false);
            this.Visible = false;
        }

        /// <summary>
        /// Shows a blocking dialog and returns its answer; in silent mode no dialog appears and the
        /// result is true, so version and exit checks continue.
        /// </summary>
        private bool openErrorMessage(Enums.eInstallerErrorCode i_InstallerErrorCode)
        {
            bool shouldContinue = true;
            if (!Installer.IsSilentInstall)
            {
                shouldContinue = MessageBoxWindowNative.OpenErrorWindow(i_InstallerErrorCode, Installer);
            }
            return shouldContinue;
        }

        /// <summary>
        /// When not silent, it shows a non-blocking dialog and returns true. When silent, it stores
        /// the code and queues a close with the free-exit flag, returning false; if queuing fails,
        /// the window stays open.
        /// </summary>
        internal bool openErrorMessageAsync(Enums.eInstallerErrorCode i_InstallerErrorCode)
        {
            if (!Installer.IsSilentInstall)
            {
                MessageBoxWindowNative.OpenErrorWindowAsync(i_InstallerErrorCode, panelTopContainer, Installer);
                return true;
            }
            else
            {
                LastInstallerErrorCode = i_InstallerErrorCode;
                try
                {
                    panelTopContainer.BeginInvoke(new Action(() =>
                                                         {
                                                             // The queued check runs later on the UI thread; a
                                                             // server error seen while the machine is offline is
                                                             // stored as NoInternetConnection instead.
                                                             if (LastInstallerErrorCode == Enums.eInstallerErrorCode.ServerConnectionError &&
                                                                !InternetConnectionHelper.ConnectedToTheInternet)
                                                             {
                                                                 LastInstallerErrorCode = Enums.eInstallerErrorCode.NoInternetConnection;
                                                             }
                                                             m_InstallerCanExitsFreely = true;
                                                             Close();
                                                         }));
                }
                catch { }
                return false;
            }
        }

        private void openAllErrorWindowsForDebuging()
        {
            // The flag is switched on for the first prerequisite dialog, then put back as it was.
            bool isDotNetSetup = Installer.IsdotNetSetup;
            Installer.IsdotNetSetup = true;
            MessageBoxWindowNative.OpenErrorWindowAsync(Enums.eInstallerErrorCode.DotNetPrerequisitesError, panelTopContainer, Installer);
            Installer.IsdotNetSetup = isDotNetSetup;
            MessageBoxWindowNative.OpenErrorWindowAsync(Enums.eInstallerErrorCode.ServerConnectionError, panelTopContainer, Installer);
            MessageBoxWindowNative.OpenErrorWindowAsync(Enums.eInstallerErrorCode.GeneralInstallationError, panelTopContainer, Installer);
            MessageBoxWindowNative.OpenErrorWindowAsync(Enums.eInstallerErrorCode.DotNetPrerequisitesError, panelTopContainer, Installer);
            MessageBoxWindowNative.OpenErrorWindowAsync(Enums.eInstallerErrorCode.LocalAppDataWritePermissionsError, panelTopContainer, Installer);
            openErrorMessage(Enums.eInstallerErrorCode.IxneviaAlreadyInstalledError);
            openErrorMessage(Enums.eInstallerErrorCode.ExitBeforeInstallationCompletedError);
            // A new, empty Process is passed only so the close-client dialog can be opened.
            Process ixneviaClientProcess = new Process();
            MessageBoxWindowNative.OpenCloseIxneviaMessage_OMT(ref ixneviaClientProcess);
        }

        /// <summary>
        /// Fills the %langid%, %pid% and %state% placeholders in a page URL, e.g.
        /// "...?l=%langid%&amp;s=%state%" with culture de and state finish gives
        /// "...?l=de&amp;s=finish". An empty base gives an empty string. The result also passes
        /// through string.Format with no arguments, so doubled braces collapse and a {0} throws.
        /// </summary>
        private string generateInstallerHtmlServerUrl(string i_BaseUrl, string i_State)
        {
            if (string.IsNullOrEmpty(i_BaseUrl))
                return string.Empty;
            return string.Format(i_BaseUrl
                                            .Replace("%langid%", IxneviaInstaller.CurrentCultureInfo.TwoLetterISOLanguageName)
                                            .Replace("%pid%", IxneviaInstaller.PartnerID.ToString())
                                            .Replace("%state%", i_State));
        }

        private void initLanguageSelector(string i_Language)
        {
            if (IxneviaInstaller.LocalizationLanguages != null && IxneviaInstaller.LocalizationLanguages.Length > 1)
            {
                // Insertion order follows LocalizationLanguages because sorting is switched off
                // here, which overrides the designer's Sorted setting.
                int languageIndex = 0;              //Index for items in the comboBox.
                int currentCultureInfoIndex = 0;
                languageSelector.Sorted = false;
                foreach (string singleLangCode in IxneviaInstaller.LocalizationLanguages)
                {
                    CultureInfo langCultureInfo = new CultureInfo(singleLangCode);
                    if (langCultureInfo != null)
                    {
                        LanguagePair languageParir = new LanguagePair()
                        {
                            CultureInfo = langCultureInfo,
                            NativeName = langCultureInfo.NativeName
                        };
                        languageSelector.Items.Insert(languageIndex, languageParir);
                        // With no tagged language, the match is on the current UI culture's
                        // two-letter code; otherwise it is on the tagged code. The last match
                        // wins, and index 0 is the default; e.g. ["en","de","fr"] with "de"
                        // selects 1.
                        if (string.IsNullOrEmpty(i_Language) && langCultureInfo.TwoLetterISOLanguageName.Equals(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
                            currentCultureInfoIndex = languageIndex;
                        else if (!string.IsNullOrEmpty(i_Language) && langCultureInfo.TwoLetterISOLanguageName.Equals(i_Language))
                            currentCultureInfoIndex = languageIndex;
                        languageIndex++;
                    }
                }
                // Changing the index from -1 raises SelectedIndexChanged, which sets the culture
                // and applies the skin.
                languageSelector.SelectedIndex = currentCultureInfoIndex;
            }
            else
            {
                tableLayoutPanel1.Controls.Remove(languageSelector);
                applyInstallerSkin();
            }
        }

        private void languageSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching culture reapplies the skin, so texts, the HTML language id and the images
            // are all rebuilt.
            IxneviaInstaller.CurrentCultureInfo = ((LanguagePair)languageSelector.SelectedItem).CultureInfo;
            applyInstallerSkin();
        }

        private delegate void SetControlPropertyThreadSafeDelegate(
            Control control,
            string propertyName,
            object propertyValue);

        /// <summary>
        /// Reapplies this form's localized resources to each control by its Name for the given
        /// culture, recursing into child controls.
        /// </summary>
        private void ChangeLanguage(CultureInfo lang, Control.ControlCollection i_ControlCollection)
        {
            foreach (Control ctl in i_ControlCollection)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(InstallerWindowNativeView));
                resources.ApplyResources(ctl, ctl.Name, lang);
                ChangeLanguage(lang, ctl.Controls);
            }
        }

        /// <summary>
        /// Off the UI thread, it re-enters itself synchronously through Invoke. On the UI thread,
        /// it sets the named public property by reflection, so the name must match exactly and the
        /// value must fit its type, e.g. "Style" with ProgressBarStyle.Marquee.
        /// </summary>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
            }
            else
            {
                control.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, control, new object[] { propertyValue });
            }
        }

        public void LogInfo(string i_LogLine)
        {
            s_Logger.LogInfo(i_LogLine);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Owns the two tooltips, which Dispose releases through it.
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Button btnAgree;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOptions;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblFinished;
        private System.Windows.Forms.ToolTip DownloadingToolTip;
        private System.Windows.Forms.Label lblStatusMessage;
        /// <summary>
        /// Holds either webBrowser or panelOptions, and is also the control used to marshal calls
        /// onto the UI thread.
        /// </summary>
        private Panel panelTopContainer;
        private WebBrowser webBrowser;
        private ComboBox languageSelector;
        /// <summary>
        /// Created by the designer but placed into the layout only by
        /// setInstallerButtonsToFinishState.
        /// </summary>
        private Button btnFinish;
        private ToolTip optionsBtnToolTip;

        /// <summary>
        /// Lays out a 4-column table whose third column takes the spare width. Row 0 (287px) holds
        /// panelTopContainer across all columns, row 1 (40px) holds the buttons, and row 2 is 8px.
        /// The progress bar, both labels and Finish are created here but added later by code. The
        /// form is fixed at 516x373.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallerWindowNativeView));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panelTopContainer = new System.Windows.Forms.Panel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.btnAgree = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOptions = new System.Windows.Forms.Button();
            this.languageSelector = new System.Windows.Forms.ComboBox();
            this.btnFinish = new System.Windows.Forms.Button();
            this.lblStatusMessage = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.lblFinished = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.DownloadingToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.optionsBtnToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.panelTopContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Silver;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.panelTopContainer, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnAgree, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnCancel, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnOptions, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.languageSelector, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 287F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(498, 326);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelTopContainer
            // 
            this.panelTopContainer.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.panelTopContainer, 4);
            this.panelTopContainer.Controls.Add(this.webBrowser);
            this.panelTopContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopContainer.Location = new System.Drawing.Point(0, 0);
            this.panelTopContainer.Margin = new System.Windows.Forms.Padding(0);
            this.panelTopContainer.Name = "panelTopContainer";
            this.panelTopContainer.Size = new System.Drawing.Size(498, 287);
            this.panelTopContainer.TabIndex = 7;
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(22, 25);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new System.Drawing.Size(498, 287);
            this.webBrowser.TabIndex = 0;
            // 
            // btnAgree
            // 
            this.btnAgree.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAgree.AutoSize = true;
            this.btnAgree.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnAgree.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnAgree.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnAgree.Location = new System.Drawing.Point(302, 300);
            this.btnAgree.Margin = new System.Windows.Forms.Padding(0, 0, 18, 0);
            this.btnAgree.MinimumSize = new System.Drawing.Size(86, 24);
            this.btnAgree.Name = "btnAgree";
            this.btnAgree.Size = new System.Drawing.Size(86, 27);
            this.btnAgree.TabIndex = 1;
            this.btnAgree.Text = "Install";
            this.btnAgree.UseVisualStyleBackColor = true;
            this.btnAgree.Click += new System.EventHandler(this.btnAgree_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.AutoSize = true;
            this.btnCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnCancel.Location = new System.Drawing.Point(406, 300);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(0, 0, 18, 0);
            this.btnCancel.MinimumSize = new System.Drawing.Size(74, 24);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(74, 27);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOptions.Image = global::GarleTro.Properties.Resources.OptionsIcon;
            this.btnOptions.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnOptions.Location = new System.Drawing.Point(18, 303);
            this.btnOptions.Margin = new System.Windows.Forms.Padding(18, 0, 0, 0);
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(24, 24);
            this.btnOptions.TabIndex = 10;
            this.btnOptions.UseVisualStyleBackColor = true;
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // languageSelector
            // 
            this.languageSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.languageSelector.CausesValidation = false;
            this.languageSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.languageSelector.DropDownWidth = 86;
            this.languageSelector.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.languageSelector.FormattingEnabled = true;
            this.languageSelector.Location = new System.Drawing.Point(60, 301);
            this.languageSelector.Margin = new System.Windows.Forms.Padding(18, 4, 3, 1);
            this.languageSelector.Name = "languageSelector";
            this.languageSelector.Size = new System.Drawing.Size(103, 24);
            this.languageSelector.Sorted = true;
            this.languageSelector.TabIndex = 11;
            this.languageSelector.SelectedIndexChanged += new System.EventHandler(this.languageSelector_SelectedIndexChanged);
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFinish.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnFinish.Location = new System.Drawing.Point(300, 313);
            this.btnFinish.Margin = new System.Windows.Forms.Padding(0, 0, 16, 0);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 24);
            this.btnFinish.TabIndex = 12;
            this.btnFinish.Text = "Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // lblStatusMessage
            // 
            this.lblStatusMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatusMessage.AutoSize = true;
            this.lblStatusMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lblStatusMessage.ForeColor = System.Drawing.Color.Black;
            this.lblStatusMessage.Location = new System.Drawing.Point(97, 307);
            this.lblStatusMessage.Margin = new System.Windows.Forms.Padding(3, 0, 3, 5);
            this.lblStatusMessage.Name = "lblStatusMessage";
            this.lblStatusMessage.Size = new System.Drawing.Size(205, 15);
            this.lblStatusMessage.TabIndex = 11;
            this.lblStatusMessage.Text = "Initializing Installer...";
            this.lblStatusMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.lblProgress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblProgress.Location = new System.Drawing.Point(16, 327);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(16, 0, 0, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(64, 12);
            this.lblProgress.TabIndex = 11;
            this.lblProgress.Text = "Installing {0}";
            // 
            // lblFinished
            // 
            this.lblFinished.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblFinished.AutoSize = true;
            this.lblFinished.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lblFinished.ForeColor = System.Drawing.Color.Black;
            this.lblFinished.Location = new System.Drawing.Point(121, 293);
            this.lblFinished.Margin = new System.Windows.Forms.Padding(9, 0, 3, 6);
            this.lblFinished.Name = "lblFinished";
            this.lblFinished.Size = new System.Drawing.Size(112, 26);
            this.lblFinished.TabIndex = 11;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar.Location = new System.Drawing.Point(128, 303);
            this.progressBar.Margin = new System.Windows.Forms.Padding(16, 0, 10, 1);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(161, 21);
            this.progressBar.TabIndex = 4;
            // 
            // InstallerWindowNativeView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.AntiqueWhite;
            this.ClientSize = new System.Drawing.Size(498, 326);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(516, 373);
            this.MinimumSize = new System.Drawing.Size(516, 373);
            this.Name = "InstallerWindowNativeView";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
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
