using System.Collections.Generic;
using GarleTro.Enums;

namespace GarleTro.StateMachine
{
    /// <summary>
    /// What the states use of the state machine: the installer, the exit reason and the page's
    /// notifications.
    /// </summary>
    public interface IInstallerStateMachineService
    {
        IIxneviaInstaller Installer { get; }
        ExitReason ExitReason { get; set; }
        void NotifyCurrentState(string stateName);
        void NotifyError(eInstallerErrorCode errorCode);
    }

    /// <summary>
    /// The page side of the state machine (the control scripting object): it receives the state
    /// changes, errors and events.
    /// </summary>
    public interface IInstallerStateMachineDelegate
    {
        void OnEvent(string eventName, object[] args);
        void OnCurrentStateChanged(string name);
        void OnError(eInstallerErrorCode errorCode, Dictionary<string, string> extra = null);
        void OnThankYouPageOpened();
    }

    /// <summary>
    /// The page's Execute parameters in the setup-installed state.
    /// </summary>
    public class StateSetupInstalledParameters
    {
        public bool RunDotNetInstaller { get; set; }
    }

    /// <summary>
    /// The page's Execute parameters after a server connection error.
    /// </summary>
    public class ServerConnectionErrorParameters
    {
        public bool Retry { get; set; }
    }
}
