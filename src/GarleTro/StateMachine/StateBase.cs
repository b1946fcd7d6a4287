/*
 * Defines what every installer state shares: it reports a name, records when it started, and maps
 * an incoming installer state to the state object to use next. Start logs the name and passes it
 * to the service. By default a state refuses Execute and reset, and allows exit but asks the user
 * first. An unexpected state is reported three ways: it is logged, raised as a service error and
 * captured through SentryReporter.
 */
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.Enums;
using System;

namespace GarleTro.StateMachine
{
    public abstract class StateBase
    {
        private static ILogger _logger = LogHelper.GetLogger();

        protected IInstallerStateMachineService _service;

        public StateBase(IInstallerStateMachineService service)
        {
            _service = service;
        }

        public abstract string Name
        {
            get;
        }

        public DateTime StartTimestamp { get; protected set; }

        public virtual bool Start()
        {
            StartTimestamp = DateTime.Now;
            _logger.LogInfo("Started state: " + Name);
            _service.NotifyCurrentState(this.Name);
            return true;
        }

        public virtual bool Execute(object parameters = null)
        {
            return false;
        }

        /// <summary>
        /// Each state returns the state the machine should move to; returning this keeps the
        /// current state in place.
        /// </summary>
        public abstract StateBase HandleStateChanged(eInstallerState newState);

        public virtual bool AllowReset()
        {
            return false;
        }

        public virtual bool AllowExit(out bool queryUser)
        {
            queryUser = true;
            return true;
        }

        public virtual void HandlePropertyChanged()
        {
        }

        protected virtual void HandleUnknownState(eInstallerState newState)
        {
            var errorMsg = String.Format("received an unexpected state: {0}", newState);

            _logger.LogError(errorMsg);
            _service.NotifyError(eInstallerErrorCode.UnexpectedState);
            SentryReporter.Instance.Capture(new Exception(errorMsg));
        }
    }
}
