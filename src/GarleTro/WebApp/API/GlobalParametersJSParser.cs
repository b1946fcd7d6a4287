/*
 * Reads named properties from an object handed over by page script, using reflection property
 * gets, and builds the installer's GlobalParameters from them. Each field is read and logged on
 * its own. A missing or mistyped property falls back to its type's default instead of failing the
 * whole parse.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.WebApp.API
{
    public class GlobalParametersJSParser
    {
        /// <summary>
        /// These are the property names the script object is expected to expose. The analytics
        /// handler reuses some of them as dictionary keys.
        /// </summary>
        public static readonly string kParamTargetDirectory = "targetDirectory";
        public static readonly string kParamCreateDesktopIcon = "createIxneviaDesktopIcon";
        public static readonly string kParamCreateAppDesktopIcon = "createAppDesktopIcon";
        public static readonly string kParamStartOnStartup = "startIxneviaOnStartup";
        public static readonly string kParamCleanPrev = "cleanPrevInstalledDataAndSettings";
        public static readonly string kLanguage = "language";

        private static ILogger _logger = LogHelper.GetLogger();
        public static StateMachine.GlobalParameters Parse(object parameters)
        {
            var param = new StateMachine.GlobalParameters();
            _logger.LogInfo("Parsing GlobalParameters...");
            // GetParam catches its own errors, so this catch is reached only when something else
            // in the block throws. In that case the caller gets null instead of a partly filled
            // object.
            try
            {
                param.TargetDirectory = GetParam<string>(kParamTargetDirectory, parameters);
                _logger.LogInfo("TargetDirectory = " + param.TargetDirectory);

                param.CreateIxneviaDesktopIcon = GetParam<bool>(kParamCreateDesktopIcon, parameters);
                _logger.LogInfo("CreateIxneviaDesktopIcon = " + param.CreateIxneviaDesktopIcon);

                param.CreateAppDesktopIcon = GetParam<bool>(kParamCreateAppDesktopIcon, parameters);
                _logger.LogInfo("CreateAppDesktopIcon = " + param.CreateAppDesktopIcon);

                param.StartIxneviaOnStartup = GetParam<bool>(kParamStartOnStartup, parameters);
                _logger.LogInfo("StartIxneviaOnStartup = " + param.StartIxneviaOnStartup);

                param.CleanPreviouslyInstalledDataAndSettings = GetParam<bool>(kParamCleanPrev, parameters);
                _logger.LogInfo("CleanPreviouslyInstalledDataAndSettings = " + param.CleanPreviouslyInstalledDataAndSettings);

                param.Language = GetParam<string>(kLanguage, parameters);
                _logger.LogInfo("Language = " + param.Language);

                return param;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("failed to parse global parameters", e);
                return null;
            }
        }

        public static T GetParam<T>(string paraName,object parameters ) {
            
            try {
                // The property is resolved by name at run time. A null parameters object, an
                // unknown name, or a value that cannot be cast to T all end in the catch. For
                // example, a property holding the string "true" cannot be unboxed as bool, so the
                // result is false.
                return (T)parameters.GetType().InvokeMember(paraName, System.Reflection.BindingFlags.GetProperty, null, parameters, null);
            } catch(Exception e) {
                _logger.LogErrorEx("failed to parse global parameter: " + paraName, e);
                // default(T) is null for strings, false for bool and 0 for int.
                return default(T);
            }
        }

    }
}
