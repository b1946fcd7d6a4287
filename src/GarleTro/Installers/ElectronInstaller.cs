/*
 * Installs an Electron-based app as a chain of installer states: OnInstallerStateChanged starts
 * the step for each new state, and most steps end by setting the next one. The download puts the
 * setup executable in a temp folder for each extension id. The install step writes a
 * configuration, runs that setup with arguments built from Options and waits for it, and the
 * post-install states then lead to InstalledSuccessfully. _downloadLocation is shared by the
 * download, progress and launch steps and is cleared whenever the download fails.
 */
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using GarleTro.DownloadHelpers;
using GarleTro.Enums;
using GarleTro.Helpers;
using GarleTro.OWCommandLine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace GarleTro.Installers
{
    public class ElectronInstaller : IxneviaInstallerBase, IIxneviaInstaller
    {
        #region members
        /// <summary>
        /// Used when Options.SetupTimeout is negative or cannot be read; see SetupTimeoutError.
        /// </summary>
        private const int kSetupDefaultTimeoutError = 90_000; //90 seconds
        /// <summary>
        /// Full path of the downloaded setup, or empty before a download starts or after it fails;
        /// InstallElectron stops when no file exists at this path.
        /// </summary>
        private string _downloadLocation = string.Empty;
        #endregion

        #region constructor
        public ElectronInstaller(Options options) : base(options)
        {
            IsSilentInstall = false;
            // This changes the Options object passed in, so anything else holding that object sees
            // the app as selected.
            options.TaggedData.SelectedApp = true;
        }
        #endregion

        #region properties
        private string LocalAppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public string DefaultInstallLocation => Path.Combine($@"{LocalAppData}\Programs", Options.TaggedData.AppName);
        public string SetupVersion => "0.0.0.0";
        public bool IsAlreadyInstalled => false;
        #endregion

        #region public methods
        /// <summary>
        /// The isElectron marker is added to the default analytics data before base.Init reports
        /// the installer launch.
        /// </summary>
        public override void Init()
        {
            AnalyticsHelper?.DefaultExtraData?.Add("isElectron", "true");
            base.Init();
        }
        public void AddFailedBundledApp(string extensionId)
        {
        }
        public void InitializeInstaller(InstallIxneviaSetupCallback callback = null)
        {
            // A null callback keeps the one set earlier; SetInstallationResultCallback and
            // StartInstallationProcess follow the same rule.
            _instllationResultCallback = callback ?? _instllationResultCallback;
            FetchInstallInfo();
        }
        public void LaunchIxneviaAndCloseInstallerAsync(bool silent)
        {
            // Nothing is launched; the installer shuts down through ExitApplication, which reports
            // finish analytics and raises ShuttingDown first.
            ExitApplication();
        }
        public void ReGenerateFirstRunXmlAsync()
        {
            CreateZenleNexConfiguration();
        }
        public void SetInstallationResultCallback(InstallIxneviaSetupCallback callback)
        {
            _instllationResultCallback = callback ?? _instllationResultCallback;
        }
        public void StartInstallationProcess(InstallIxneviaSetupCallback callback)
        {
            _instllationResultCallback = callback ?? _instllationResultCallback;
            // Setting this state makes OnInstallerStateChanged run DownloadSetup synchronously on
            // the calling thread.
            InstallerState = eInstallerState.DownloadingSetup;
        }
        public bool StartInstallingDotNetPrerequisiteState()
        {
            return true;
        }
        public bool StartInstallingState(bool skipClientRunningTest, ClientRunningCallback callback = null)
        {
            // Both arguments are ignored; the Installing state starts InstallElectron in the
            // background.
            InstallerState = eInstallerState.Installing;
            return true;
        }
        #endregion

        #region protected Methods
        protected override void OnInstallInfoReady(InstallInfoResult installInfoResult)
        {
            // Experiments from the server replace the current set only when they are non-null; the
            // headless and CMP changes below apply to whichever set results.
            GlobalParamters.Experiments = installInfoResult.Experiments ?? GlobalParamters.Experiments;
            // start as headless
            if (Options.Headless)
            {
                GlobalParamters.Experiments["headless"] = "true";
                _logger.LogInfo("Add headless experiment");
            }

            // test the CMP - remove the no-cmp experiment if exist
            if (Options.TestCMP)
            {
                _logger.LogInfo("Add 'no-cmp' experiment");
                // Removing a key that is not present does nothing, so this also works when the
                // server sent no no-cmp entry.
                GlobalParamters.Experiments.Remove("no-cmp");
            }
            // Initialized is set only after the experiments are adjusted, so state subscribers see
            // the final set.
            InstallerState = eInstallerState.Initialized;
        }
        protected override void OnInstallerStateChanged(eInstallerState old, eInstallerState state)
        {
            try
            {
                // lock(this) serializes state handling in this override; it is separate from the
                // base _sync lock that guards the state value.
                lock (this)
                {
                    switch (state)
                    {
                        case eInstallerState.DownloadingSetup:
                            // The download starts inline, so its start-up exceptions reach the
                            // catch below and become ErrorState.
                            DownloadSetup();
                            break;
                        case eInstallerState.Installing:
                            // Later steps start asynchronously, so their exceptions never reach
                            // this catch; InstallElectron catches its own errors, and the other
                            // steps only set the next state.
                            new Action(() => { InstallElectron(); }).BeginInvoke(null, null);
                            break;
                        case eInstallerState.SetupInstalled:
                            new Action(() => { OnSetupInstalled(); }).BeginInvoke(null, null);
                            break;
                        case eInstallerState.PostInstallation:
                            new Action(() => { PerformPostInstallation(); }).BeginInvoke(null, null);
                            break;
                        case eInstallerState.InstalledSuccessfully:
                            new Action(() => { InstalledSuccessfully(); }).BeginInvoke(null, null);
                            break;
                    }
                    // Subscribers are notified after the step for the new state has started, still
                    // inside the lock.
                    base.OnInstallerStateChanged(old, state);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"change state error '{old}' -> '{state}'", e);
                // Setting ErrorState runs this method again, unless the state is already
                // ErrorState; no case matches, so that run only raises the event.
                InstallerState = eInstallerState.ErrorState;
            }
        }
        #endregion

        #region private methods

        private void OnSetupInstalled()
        {
            // Part of the automatic chain from SetupInstalled through PostInstallation to
            // InstalledSuccessfully, where each state set starts the next background step.
            InstallerState = eInstallerState.PostInstallation;
        }

        private void InstalledSuccessfully()
        {
            _logger.LogInfo("Ixnevia Electron installer - install Successfully");
            // Without AutoCloseOnFinishInstallation, the installer stays open after success.
            if (Options.AutoCloseOnFinishInstallation)
            {
                ExitApplication();
            }
        }

        private void InstallElectron()
        {
            try
            {
                // File.Exists is false for the empty path that a failed or never-started download
                // leaves, so that case also ends here.
                if (!File.Exists(_downloadLocation))
                {
                    throw new FileNotFoundException("can't find setup file", _downloadLocation);
                }

                // create configuration file
                CreateZenleNexConfiguration();

                // install
                LaunchSetup();

                // On success the order is: finish type, callback, SetupInstalled (which starts the
                // post-install chain), then analytics.
                FinishType = eInstallerFinishTypes.InstalledSuccesfully;
                _instllationResultCallback?.Invoke(eIxneviaInstallationResult.InstalledSuccesfully);
                InstallerState = eInstallerState.SetupInstalled;
                Analytics.InstalledSuccessfully();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("install electron app error", e);
                // Every failure here is reported to the callback as SetupExtractError, including a
                // timeout or a non-zero exit code from LaunchSetup.
                InstallerState = eInstallerState.ErrorState;
                _instllationResultCallback?.Invoke(eIxneviaInstallationResult.SetupExtractError);
            }
        }

        private void DownloadSetup()
        {
            try
            {
                // Cleared first, so a failure before the path is assigned leaves it empty.
                _downloadLocation = string.Empty;
                // Example: extension id abc gives
                // %TEMP%\ow-electron-setup-abc\ow-electron-setup.exe, so each extension id has its
                // own folder and a rerun targets the same file.
                var downloadPath = Path.Combine(Path.GetTempPath(), "ow-electron-setup-" + Options.TaggedData.ExtensionId);
                if (!Directory.Exists(downloadPath))
                {
                    Directory.CreateDirectory(downloadPath);
                }
                _downloadLocation = Path.Combine(downloadPath, "ow-electron-setup.exe");

                var downloader = new ElectronCustomDownloader(this, eInstallerState.SetupReadyForInstall);
                downloader.FileDownloadProgressChanged += HandleFileDownloadProgressChanged;
                downloader.BeginDownload(new Uri(Options.ZenleNexUrl), _downloadLocation);
            }
            catch (Exception e)
            {
                // The exception is logged, the path is cleared and the exception is rethrown, so
                // OnInstallerStateChanged sets ErrorState.
                _logger.LogErrorEx($"fail to start download electron setup {Options.ZenleNexUrl}' to: {_downloadLocation} ", e);
                _downloadLocation = string.Empty;
                throw e;
            }
        }

        private void HandleFileDownloadProgressChanged(object sender, FileDownloadProgressEventArgs e)
        {
            var errors = new eDownloadState[]
            {
                eDownloadState.ErrorDiskSpace,
                eDownloadState.ErrorDownloading,
                eDownloadState.ErrorExtracting,
                eDownloadState.ErrorCheckSum
            };

            // Any of these four states counts as a failed download and clears the setup path, so a
            // later InstallElectron call fails with FileNotFoundException.
            var isErrorState = errors.Contains(e.DownloadState);

            if (isErrorState)
            {
                _logger.LogError("download setup file error: " + e.DownloadState.ToString());
                _downloadLocation = string.Empty;
            }

            // close downloader
            try
            {
                // The downloader is disposed once it reaches an error or success state; any
                // exception while disposing is swallowed.
                if (isErrorState || e.DownloadState == eDownloadState.FinishedSuccessfully)
                {
                    (sender as DownloadHelper).Dispose();
                }
            }
            catch
            {
            }

            // Every progress report, errors included, is passed on to the base
            // FileDownloadProgressChanged subscribers after this handling.
            InvokeFileDownloadProgressChanged(e);
        }

        private bool CreateZenleNexConfiguration()
        {
            try
            {
                var helper = new ElectronConfigurationHelper(this.GlobalParamters, Options.TaggedData.ExtensionId);
                // Any exception while building or writing the configuration gives false instead of
                // propagating.
                return helper.WriteZenleNexConfig();
            }
            catch { return false; }
        }

        private void LaunchSetup()
        {
            var setupArgs = string.Empty;

            // Example: with silent setup on, additional args --foo and TargetPath C:\Apps, the
            // arguments are /S --force-run --foo  /d="C:\Apps", with a doubled space before /d.
            if (Options.ElectronSlientSetup)
            {
                setupArgs += "/S --force-run";
            }

            if (!string.IsNullOrEmpty(Options.ElectronAdditionalArgs))
            {
                setupArgs += $" {Options.ElectronAdditionalArgs} ";
            }

            // The /d switch is added only when a target path is set; otherwise no install
            // directory is passed.
            var targetArg = !string.IsNullOrEmpty(GlobalParamters.TargetPath) ? $"/d=\"{GlobalParamters.TargetPath}\"" : "";
            var arguments = $"{setupArgs} {targetArg}";

            // RunAsUser can fall back to RunAsAdmin when the unelevated start throws; either way,
            // the returned process is disposed when this method ends.
            using var process = Options.RunSetupAsUser ? this.RunAsUser(arguments) : this.RunAsAdmin(arguments);

            if (process == null)
            {
                throw new Exception("setup error, fail to run setup");
            }

            process.EnableRaisingEvents = true;

            // Waits at most SetupTimeoutError milliseconds; on timeout the setup is killed, kill
            // errors are ignored, and the failure is thrown to InstallElectron.
            if (!process.WaitForExit(this.SetupTimeoutError))
            {
                try
                {
                    process?.Kill();
                }
                catch { }
                throw new Exception("Setup timeout");
            }

            _logger.LogInfo($"setup exit code: {process.ExitCode}");
            if (process.ExitCode != 0)
            {
                throw new Exception("setup error");
            }
        }


        private Process RunAsAdmin(string arguments)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = _downloadLocation,
                Arguments = arguments,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            _logger.LogInfo("execute setup as admin: " + _downloadLocation + " args: " + startInfo.Arguments);
            return Process.Start(startInfo);
        }

        private Process RunAsUser(string arguments)
        {
            var launched = false;
            try
            {
                _logger.LogInfo("Run setup as user");
                Helpers.SystemUtility.ExecuteProcessUnElevated(_downloadLocation, arguments, "");
                launched = true;
                _logger.LogInfo("wait to setup..");
                Process setupProcess = null;
                // The setup is found by polling for any process named after the setup file,
                // ow-electron-setup, until one appears or SetupTimeoutError milliseconds pass; the
                // first match is taken.
                SpinWait.SpinUntil(() => (setupProcess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_downloadLocation)).FirstOrDefault()) != null, SetupTimeoutError);
                // Null when the setup never showed up; LaunchSetup reports that and sets the events.
                return setupProcess;
            }
            // Once the setup was started, it is not started a second time as admin.
            catch (Exception e) when (!launched)
            {
                _logger.LogErrorEx("error running setup as user, trying as admin", e);
                return this.RunAsAdmin(arguments);
            }
        }

        public bool StartPostInstallationState()
        {
            // Jumps straight into the post-install chain, which ends in InstalledSuccessfully.
            InstallerState = eInstallerState.PostInstallation;
            return true;
        }

        private void PerformPostInstallation()
        {
            InstallerState = eInstallerState.InstalledSuccessfully;
        }

        private int SetupTimeoutError
        {
            get
            {
                try
                {
                    // Examples: -1 gives 90000, 500 is raised to the 1000 floor, and 120000 is
                    // kept; any exception while reading the option also gives 90000.
                    if (Options.SetupTimeout.Value < 0)
                    {
                        return kSetupDefaultTimeoutError;
                    }
                    return Math.Max(Options.SetupTimeout.Value, 1000);
                }
                catch
                {
                    return kSetupDefaultTimeoutError;
                }
            }
        }
        #endregion
    }
}
