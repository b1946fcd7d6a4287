/*
 * Idle state of the Electron install flow. On Start it sets the installer state to Idle, and
 * Execute asks the installer to initialize with no arguments. The next reported installer state
 * decides the transition: Idle and FetchingSetupLink keep this state, and Initialized moves to a
 * new StateInitialized. Any other state is reported as unexpected, and the machine stays idle.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.Enums;

namespace GarleTro.StateMachine
{
    //===========
    // Logic:
    // Electron installation idle state
    //===========
    public class StateElectronIdle : StateBase
    {
        public static readonly string kStateName = "idle";


        public StateElectronIdle(IInstallerStateMachineService service) : base(service) 
        {
        }

        public override string Name {
            get {
                return kStateName;
            }
        }

        public override bool Start()
        {
            base.Start();
            // Because this runs on every Start, re-entering this state also puts the installer
            // back to Idle.
            _service.Installer.InstallerState = eInstallerState.Idle;
            return true;
        }

        public override bool Execute(object parameters)
        {
            _service.Installer.InitializeInstaller(null);
            return true;
        }

        public override bool AllowReset()
        {
            return false;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            switch (newState) {
                case eInstallerState.Idle:
                case eInstallerState.FetchingSetupLink:
                    return this;
                case eInstallerState.Initialized:
                    return new StateInitialized(_service);

                default:
                    // The unknown state is reported, but the machine does not move; the caller
                    // keeps this same instance.
                    base.HandleUnknownState(newState);
                    return this;
            }
        }
    }
}
