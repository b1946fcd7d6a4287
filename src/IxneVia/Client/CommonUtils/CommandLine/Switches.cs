/*
 * Holds the string names of command-line switches and the codes used with a helper subprocess. The
 * nested IxneviaCommand groups four things for that helper: the process-type value, the switch
 * that names which command to run, the exit codes and the command types. The outer constants are
 * further switch names. Nothing here parses a command line.
 */
namespace IxneVia.Client.CommonUtils.CommandLine
{
    public sealed class Switches
    {
        public sealed class IxneviaCommand
        {
            public const string KIxneviaCommandSubProcessType = "ow-helper";
    
            /// <summary>
            /// the command line switch used to denote the command type
            /// </summary>
            public const string kCommand = "command";

    
            /// <summary>
            /// Every member has an explicit number, so adding a member does not shift the existing
            /// codes.
            /// </summary>
            public enum HelperSubProcessExitCode
            {
                Success = 0, //the invoke was successful
                InvalidCommand = 1, //the command type was not specified
                Crashed = 2,
                Timeout = 998,
                FailToLaunch = 999,
                UnkownError = 1000,
            }

            /// <summary>
            /// Extract7Z is the only command type and has the implicit value 0.
            /// </summary>
            public enum OWHelperCommandType
            {
                Extract7Z,
            }
        }

        /// <summary>
        /// Switch names are plain strings. Changing a value changes the name expected on the
        /// command line, while renaming a constant does not.
        /// </summary>
        public const string kOWProcessId = "ow-process-id";
        public const string kEnableFeatures = "ow-enable-features";
        public const string kDisableFeatures = "ow-disable-features";
        public const string kOrigin = "origin";        
        public const string kLaunchParamerters = "parameters";
        public const string kLaunchapp = "launchapp";
        public const string kDisableGPU = "ow-disable-gpu";
        public const string kEnableOWC = "ow-enable-owc";
        public const string kExtensionUID = "uid";
        public const string kVideoFrameSizeMethod = "recoding-frame-size-method";
        public const string kEnableAutomation = "enable-automation";
        public const string kEnableCefLogger = "enable-cef-logger";
        public const string kUnInstallAllApps = "run-app-uninstalls";
        public const string kUninstallMultipleApps = "uninstall-multiple-apps";
        public const string kRuntimeAppDir = "runtime-app-dir";
        public const string kLogNativeGameEventsSDK = "log-native-game-events";
       
    }
}
