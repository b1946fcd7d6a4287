using Newtonsoft.Json;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.Enums;

namespace GarleTro.StateMachine {
    //===========
    // Logic:
    // Begins when the installer is ready to install
    // Moves to StateInstalling once the installer reports the Installing state
    // Execute:
    // - call StartInstallingState on the installer
    // Error Handling:
    // - In case StartInstallingState reports an error, call NotifyError with GeneralInstallationError
    // - Any other state goes back to StateIdle
    //===========
    public class StateSetupReadyForInstall : StateBase {

        private static ILogger _logger = LogHelper.GetLogger();

        public static readonly string kStateName = "setup_ready_for_install";
        StateInstalling _stateInstalling;

        public StateSetupReadyForInstall(IInstallerStateMachineService service) : base(service)
        {
            // Built once up front, so entering Installing hands over this same instance.
            _stateInstalling = new StateInstalling(service);
        }

        public override string Name
        {
            get
            {
                return kStateName;
            }
        }

        public override bool Start()
        {
            base.Start();
            // Starting this state begins installing at once, with no wait for a page Execute call.
            this.Execute(null);
            return true;
        }

        public override bool Execute(object parameters)
        {
            StartInstallingState();
            return true;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            switch (newState)
            {
                case eInstallerState.Installing:
                    return _stateInstalling;

                default:
                    base.HandleUnknownState(newState);
                    // Any state other than Installing falls back to a fresh idle state after
                    // reporting the unexpected state.
                    return new StateIdle(_service);
            }
        }

        private bool StartInstallingState()
        {
            // The call returns before the installer finishes, so this method always returns true
            // whatever the outcome.
            _service.Installer.StartInstallingState(true, (System.Diagnostics.Process ixneviaClientProcess) =>
            {
                // Runs only on the failure path of StartInstallingState; success is seen later as
                // a state change to Installing.
                _logger.LogError($"We got an error when calling StartInstallingState ?");
                _service.NotifyError(eInstallerErrorCode.GeneralInstallationError);
            });
            return true;
        }
    }
}
