/*
 * Each state class answers the installer's state changes for one stage of the web installer and,
 * where the page acts, its Execute call. HandleStateChanged returns either the same instance,
 * meaning stay, or a new state built on the same service, which the state machine then starts. The
 * states here cover idle and initialized, then installing, setup installed, post-installation and
 * installed successfully. States that download subscribe to download progress in Start and report
 * failures by setting the exit reason and notifying the page.
 */
using GarleTro.Enums;

namespace GarleTro.StateMachine
{
    //===========
    // Logic:
    // Waits for the page's Execute, which initializes the installer (a retry after a server
    // connection error as well); reaching Initialized moves to StateInitialized.
    //===========
    public class StateIdle : StateBase
    {
        public static readonly string kStateName = "idle";

        public StateIdle(IInstallerStateMachineService service) : base(service)
        {
        }

        public override string Name
        {
            get { return kStateName; }
        }

        public override bool Execute(object parameters)
        {
            // Any parameters other than ServerConnectionErrorParameters, null included, start
            // initialization; only an explicit Retry of false declines, returning false.
            ServerConnectionErrorParameters errorParameters = parameters as ServerConnectionErrorParameters;
            if (errorParameters != null && !errorParameters.Retry)
                return false;
            _service.Installer.InitializeInstaller(null);
            return true;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            switch (newState)
            {
                case eInstallerState.Idle:
                // Staying on Idle and FetchingSetupLink keeps this instance, so the state machine
                // neither logs nor restarts it.
                case eInstallerState.FetchingSetupLink:
                    return this;
                case eInstallerState.Initialized:
                    return new StateInitialized(_service);
                case eInstallerState.ErrorState:
                    // The install info could not be had; the page may retry with Execute.
                    _service.NotifyError(eInstallerErrorCode.ServerConnectionError);
                    return this;
                default:
                    // Unknown installer states are handed to HandleUnknownState and the machine
                    // stays idle.
                    HandleUnknownState(newState);
                    return this;
            }
        }
    }

    //===========
    // Logic:
    // The installer knows what to install. The page's Execute starts the downloads (again, after
    // a failed one, when it asks to retry); this state lasts through them and reports a failed
    // download, then SetupReadyForInstall moves on.
    //===========
    public class StateInitialized : StateDownloadingBase
    {
        public static readonly string kStateName = "initialized";

        public StateInitialized(IInstallerStateMachineService service) : base(service)
        {
        }

        public override string Name
        {
            get { return kStateName; }
        }

        public override bool Execute(object parameters)
        {
            ServerConnectionErrorParameters errorParameters = parameters as ServerConnectionErrorParameters;
            if (errorParameters != null && !errorParameters.Retry)
                return false;
            // Set before the downloads start, so an exit during them reports a cancellation after
            // starting the download; the callback below overwrites it with InstallationFailed when
            // the result is not InstalledSuccesfully.
            _service.ExitReason = ExitReason.CancelledAfterStartingDownload;
            _service.Installer.FinishType = eInstallerFinishTypes.CancelAfterStartDownload;
            _service.Installer.StartInstallationProcess(result =>
            {
                if (result != eIxneviaInstallationResult.InstalledSuccesfully)
                {
                    _service.ExitReason = ExitReason.InstallationFailed;
                    _service.NotifyError(eInstallerErrorCode.GeneralInstallationError);
                }
            });
            return true;
        }

        /// <summary>
        /// Reset is allowed while in this state, returning the machine to StateIdle.
        /// </summary>
        public override bool AllowReset()
        {
            return true;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            switch (newState)
            {
                case eInstallerState.Initialized:
                case eInstallerState.DownloadingSetup:
                case eInstallerState.DownloadingGamesList:
                case eInstallerState.DownloadingBundledApps:
                    return this;
                case eInstallerState.SetupReadyForInstall:
                    // Undoes the subscription made in StateDownloadingBase.Start, so this instance
                    // stops reporting download errors once the next state takes over.
                    _service.Installer.FileDownloadProgressChanged -= OnFileDownloadProgressChanged;
                    return new StateSetupReadyForInstall(_service);
                default:
                    // Any other state is handed to HandleUnknownState and this state is kept.
                    HandleUnknownState(newState);
                    return this;
            }
        }
    }

    //===========
    // Logic:
    // A state that downloads: while it lasts, a failed download is reported to the page.
    //===========
    public abstract class StateDownloadingBase : StateBase
    {
        protected StateDownloadingBase(IInstallerStateMachineService service) : base(service)
        {
        }

        /// <summary>
        /// Runs the base start first, then subscribes OnFileDownloadProgressChanged to the
        /// installer's download progress; StateInitialized unsubscribes when it hands over on
        /// SetupReadyForInstall.
        /// </summary>
        public override bool Start()
        {
            base.Start();
            _service.Installer.FileDownloadProgressChanged += OnFileDownloadProgressChanged;
            return true;
        }

        public virtual void OnFileDownloadProgressChanged(object sender, FileDownloadProgressEventArgs e)
        {
            // Only the error states listed act; other download states pass through untouched. For
            // example ErrorDiskSpace is reported exactly like ErrorDownloading: exit reason
            // DownloadFailed, finish type DownloadFailed and a ServerConnectionError to the page,
            // which the page can answer with a retrying Execute.
            switch (e.DownloadState)
            {
                case eDownloadState.ErrorDownloading:
                case eDownloadState.ErrorDiskSpace:
                    _service.ExitReason = ExitReason.DownloadFailed;
                    _service.Installer.FinishType = eInstallerFinishTypes.DownloadFailed;
                    _service.NotifyError(eInstallerErrorCode.ServerConnectionError);
                    break;
                // Checksum and extraction failures set their own exit reasons but leave FinishType
                // unchanged and report a general installation error.
                case eDownloadState.ErrorCheckSum:
                    _service.ExitReason = ExitReason.ChecksumError;
                    _service.NotifyError(eInstallerErrorCode.GeneralInstallationError);
                    break;
                case eDownloadState.ErrorExtracting:
                    _service.ExitReason = ExitReason.SetupExtractError;
                    _service.NotifyError(eInstallerErrorCode.GeneralInstallationError);
                    break;
            }
        }
    }

    //===========
    // Logic:
    // The setup runs; SetupInstalled moves on.
    //===========
    public class StateInstalling : StateBase
    {
        public static readonly string kStateName = "installing";

        public StateInstalling(IInstallerStateMachineService service) : base(service)
        {
        }

        public override string Name
        {
            get { return kStateName; }
        }

        /// <summary>
        /// Exit is refused without asking the user while the setup runs.
        /// </summary>
        public override bool AllowExit(out bool queryUser)
        {
            queryUser = false;
            return false;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            switch (newState)
            {
                case eInstallerState.Installing:
                    return this;
                case eInstallerState.SetupInstalled:
                    return new StateSetupInstalled(_service);
                // Unlike idle and initialized, an unexpected installer state here drops the
                // machine back to a new StateIdle.
                default:
                    HandleUnknownState(newState);
                    return new StateIdle(_service);
            }
        }
    }

    //===========
    // Logic:
    // The setup is installed. The page's Execute says whether to run the .NET installer; it runs
    // when asked and needed, else post-installation starts.
    //===========
    public class StateSetupInstalled : StateBase
    {
        public static readonly string kStateName = "setup_installed";

        public StateSetupInstalled(IInstallerStateMachineService service) : base(service)
        {
        }

        public override string Name
        {
            get { return kStateName; }
        }

        public override bool Execute(object parameters)
        {
            // The .NET installer runs only when all three hold: the parameters are
            // StateSetupInstalledParameters, RunDotNetInstaller is true and RequiresInstallation
            // says it is needed; null or other parameters go to post-installation.
            StateSetupInstalledParameters setupParameters = parameters as StateSetupInstalledParameters;
            if (setupParameters != null && setupParameters.RunDotNetInstaller &&
                StateInstallingDotNetPrerequisites.RequiresInstallation(_service.Installer, _service.Installer.Options))
            {
                // Execute's result is whatever the installer's start call returns.
                return _service.Installer.StartInstallingDotNetPrerequisiteState();
            }
            return _service.Installer.StartPostInstallationState();
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            switch (newState)
            {
                case eInstallerState.InstallingDotNetPrerequisites:
                    return new StateInstallingDotNetPrerequisites(_service);
                case eInstallerState.PostInstallation:
                    return new StatePostInstallation(_service);
                // No case returns this, so any other state, SetupInstalled again included, goes to
                // HandleUnknownState and then to a new StateIdle.
                default:
                    HandleUnknownState(newState);
                    return new StateIdle(_service);
            }
        }
    }

    //===========
    // Logic:
    // Registry, shortcuts and apps are set up; UpdateDefaultExtensions moves on.
    //===========
    public class StatePostInstallation : StateBase
    {
        public static readonly string kStateName = "post_installation";

        public StatePostInstallation(IInstallerStateMachineService service) : base(service)
        {
        }

        public override string Name
        {
            get { return kStateName; }
        }

        /// <summary>
        /// Exit is refused without asking while registry, shortcuts and apps are being set up.
        /// </summary>
        public override bool AllowExit(out bool queryUser)
        {
            queryUser = false;
            return false;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            switch (newState)
            {
                // Moves to the default-extensions step when the installer reports one.
                case eInstallerState.UpdateDefaultExtensions:
                    return new StateUpdateDefaultExtension(_service);
                case eInstallerState.InstalledSuccessfully:
                    // The Electron installer has no default-extensions step.
                    return new StateInstalledSuccessfully(_service);
                default:
                    HandleUnknownState(newState);
                    return new StateIdle(_service);
            }
        }
    }

    //===========
    // Logic:
    // The install is done; the page offers to launch the client.
    //===========
    public class StateInstalledSuccessfully : StateBase
    {
        public static readonly string kStateName = "installed_successfully";

        public StateInstalledSuccessfully(IInstallerStateMachineService service) : base(service)
        {
        }

        public override string Name
        {
            get { return kStateName; }
        }

        /// <summary>
        /// Exit is allowed without asking the user once the install has finished.
        /// </summary>
        public override bool AllowExit(out bool queryUser)
        {
            queryUser = false;
            return true;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            // Every installer state change keeps this instance, so no installer state change moves
            // the machine out of it.
            return this;
        }
    }
}
