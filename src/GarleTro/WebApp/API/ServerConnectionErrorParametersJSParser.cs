/*
 * Builds ServerConnectionErrorParameters from a script object by reading its retry property
 * through reflection.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.WebApp.API
{
    public class ServerConnectionErrorParametersJSParser
    {
        private const string kParamRetry = "retry";

        private static ILogger _logger = LogHelper.GetLogger();

        public static StateMachine.ServerConnectionErrorParameters Parse(object parameters)
        {
            var param = new StateMachine.ServerConnectionErrorParameters();

            try
            {
                // The cast needs a real bool. A missing property, a null object or a non-bool
                // value throws, and Parse then logs and returns null, so callers must handle null.
                param.Retry = (bool)parameters.GetType().InvokeMember(kParamRetry,
                    System.Reflection.BindingFlags.GetProperty,
                    null, parameters, null);


                return param;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("failed to parse state_installing parameters", e);
                return null;
            }
        }
    }
}
