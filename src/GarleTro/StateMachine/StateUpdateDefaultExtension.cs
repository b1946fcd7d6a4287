/*
 * Last step after installing. On Start it records a successful install both as the service exit
 * reason and as the installer finish type. The next installer state change, whatever its value,
 * detaches the download progress handler and moves to StateInstalledSuccessfully.
 */
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.Enums;

namespace GarleTro.StateMachine
{
    //===========
    // Logic:
    // Marks the installation as finished successfully.
    // On the next state change go to StateInstalledSuccessfully
    //===========
    public class StateUpdateDefaultExtension : StateDownloadingBase
    {
        private static ILogger _logger = LogHelper.GetLogger();

        public static readonly string kStateName = "update_default_extensions";

        public StateUpdateDefaultExtension(IInstallerStateMachineService service) : base(service)
        {
        }
        public override string Name
        {
            get
            {
                return kStateName;
            }
        }

        public override bool AllowExit(out bool queryUser)
        {
            // Unlike the base default, exit here needs no confirmation from the user.
            queryUser = false;
            return true;
        }

        public override bool Start()
        {
            base.Start();
            _service.ExitReason = ExitReason.InstalledSuccessfully;
            _service.Installer.FinishType = eInstallerFinishTypes.InstalledSuccesfully;
            return true;
        }

        public override StateBase HandleStateChanged(eInstallerState newState)
        {
            // Unsubscribing before leaving stops this discarded state from getting further
            // download progress events.
            _service.Installer.FileDownloadProgressChanged -= OnFileDownloadProgressChanged;
            return new StateInstalledSuccessfully(_service);
        }
    }
}
