/*
 * Keeps one current state object for the web page's installer and swaps it as the installer
 * reports progress. The installer's InstallerStateChanged event feeds HandleStateChanged, which
 * asks the current state for its successor and starts it only when a different object comes back.
 * The page's Execute, AllowExit and HandlePropertyChanged calls go straight to whichever state is
 * current. Reset replaces the state with a fresh StateIdle when the current one agrees. States
 * reach back through the service interface to read the installer, set the exit reason and notify
 * the page.
 */
using System;
using GarleTro.Enums;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.StateMachine
{
    /// <summary>
    /// Drives the installer for the web page: each installer state change is handed to the
    /// current state, which returns the next one; the page's calls go to the current state, and
    /// state changes and errors go back to the page through the delegate.
    /// </summary>
    public class InstallerStateMachine : IInstallerStateMachineService
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Guards the swap of m_State between the installer's event and Reset; the new state's
        /// Start runs after the lock is released.
        /// </summary>
        private readonly object m_Lock = new object();
        private readonly IInstallerStateMachineDelegate m_Delegate;
        private StateBase m_State;
        private GlobalParameters m_GlobalParameters;

        public InstallerStateMachine(IInstallerStateMachineDelegate i_Delegate, IIxneviaInstaller i_Installer)
        {
            m_Delegate = i_Delegate;
            Installer = i_Installer;
            ExitReason = ExitReason.Empty;
            // Subscribed before the first state is created and started, so no state change
            // reported from then on is missed.
            Installer.InstallerStateChanged += (sender, e) => HandleStateChanged(e.InstallerState);
            // An IxneviaInstaller begins in StateIdle; any other IIxneviaInstaller begins in
            // StateElectronIdle.
            m_State = Installer is IxneviaInstaller ? (StateBase)new StateIdle(this) : new StateElectronIdle(this);
            m_State.Start();
        }

        public IIxneviaInstaller Installer { get; private set; }

        public ExitReason ExitReason { get; set; }

        public string CurrentState
        {
            get { return m_State.Name; }
        }

        public string SelectedLanguage { get; set; }

        /// <summary>
        /// The page's choices, handed on to the installer's parameters.
        /// </summary>
        public GlobalParameters GlobalParameters
        {
            get { return m_GlobalParameters; }
            set
            {
                m_GlobalParameters = value;
                // Copies each choice onto the installer's GlobalParamters; a null value throws
                // NullReferenceException here, after m_GlobalParameters has already been replaced.
                Installer.GlobalParamters.TargetPath = value.TargetDirectory;
                Installer.GlobalParamters.CreateIxneviaDesktopShortcut = value.CreateIxneviaDesktopIcon;
                Installer.GlobalParamters.CreateAppDesktopShortcut = value.CreateAppDesktopIcon;
                Installer.GlobalParamters.LaunchOnWindowsStarts = value.StartIxneviaOnStartup;
                Installer.GlobalParamters.CleanPreviousSettings = value.CleanPreviouslyInstalledDataAndSettings;
                // An empty or null Language leaves the earlier SelectedLanguage in place.
                if (!string.IsNullOrEmpty(value.Language))
                    SelectedLanguage = value.Language;
            }
        }

        public bool Execute(object parameters)
        {
            return m_State.Execute(parameters);
        }

        /// <summary>
        /// Back to idle, where the current state allows it.
        /// </summary>
        public bool Reset()
        {
            lock (m_Lock)
            {
                if (!m_State.AllowReset())
                    return false;
                // The replacement is a StateIdle whichever idle state the machine began in.
                m_State = new StateIdle(this);
            }
            // Set after m_State is already the new StateIdle, so if this raises
            // InstallerStateChanged the idle state receives Idle and keeps itself.
            Installer.InstallerState = eInstallerState.Idle;
            m_State.Start();
            return true;
        }

        public bool AllowExit(out bool queryUser)
        {
            return m_State.AllowExit(out queryUser);
        }

        public void ExitReporting()
        {
            Installer.ExitReporting(ExitReason);
        }

        public void HandlePropertyChanged()
        {
            m_State.HandlePropertyChanged();
        }

        public void NotifyEvent(string eventName)
        {
            m_Delegate.OnEvent(eventName, new object[0]);
        }

        public void NotifyCurrentState(string stateName)
        {
            m_Delegate.OnCurrentStateChanged(stateName);
        }

        public void NotifyError(eInstallerErrorCode errorCode)
        {
            m_Delegate.OnError(errorCode);
        }

        private void HandleStateChanged(eInstallerState newState)
        {
            StateBase next;
            lock (m_Lock)
            {
                next = m_State.HandleStateChanged(newState);
                // Returning the same instance means no transition: nothing is logged and Start is
                // not called again.
                if (next == m_State)
                    return;
                m_State = next;
            }
            s_Logger.LogInfo("Installer state " + newState + " -> " + next.Name);
            next.Start();
        }
    }
}
