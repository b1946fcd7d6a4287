/*
 * Why an install could not go on; NoError is zero, the default of an unset code.
 */
namespace GarleTro.Enums
{
    public enum eInstallerErrorCode
    {
        NoError,
        ServerConnectionError,
        NoInternetConnection,
        GeneralInstallationError,
        /// <summary>
        /// Shares its value with the alias below, so turning that value into a name may give either
        /// spelling.
        /// </summary>
        DotNetPrerequisitesError,
        LocalAppDataWritePermissionsError,
        IxneviaAlreadyInstalledError,
        ExitBeforeInstallationCompletedError,
        InstallUnableToLoadWebView,
        UnexpectedState,
        UserOn32BitOSArchitecture,
        WebappRenderError,

        /// <summary>
        /// The older spelling of DotNetPrerequisitesError.
        /// </summary>
        DotNetPrerequisuiteError = DotNetPrerequisitesError
    }
}
