/*
 * Builds StateSetupInstalledParameters from a script object by reading its runDotNetInstaller
 * property through reflection.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.WebApp.API
{
    public class StateSetupInstalledParametersJSParser
    {
        private const string kParamRunDotNetInstaller = "runDotNetInstaller";

        private static ILogger _logger = LogHelper.GetLogger();

        public static StateMachine.StateSetupInstalledParameters Parse(object parameters)
        {
            var param = new StateMachine.StateSetupInstalledParameters();

            try
            {
                // Unlike GlobalParametersJSParser, this parser has no per-property default. Any
                // failure to read the value or cast it to bool makes Parse return null instead of
                // parameters holding false.
                param.RunDotNetInstaller = (bool)parameters.GetType().InvokeMember(kParamRunDotNetInstaller,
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
