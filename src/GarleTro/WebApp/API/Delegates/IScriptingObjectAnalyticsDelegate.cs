namespace GarleTro.WebApp.API.Delegates
{
    /// <summary>
    /// Usage events raised from the setup page, one call per user action.
    /// </summary>
    public interface IScriptingObjectAnalyticsDelegate
    {
        /// <summary>
        /// Triggered when user clicks on "Settings"
        /// </summary>
        void SettingsClicked();
        /// <summary>
        /// Triggered when user clicks "Next"
        /// </summary>
        /// <param name="extraInfo">contains info about checkbox selections</param>
        void NextClicked(string extraInfo);
        /// <summary>
        /// Triggered when user changes language in dropdown
        /// </summary>
        void LanguageChanged(string langCode);
        /// <summary>
        /// Triggered when user declines installing .Net 4.5
        /// </summary>
        void UserDeclinedNet45();
        /// <summary>
        /// about to close the installer. recursive.
        /// </summary>
        void ExitClicked(string windowName);
        /// <summary>
        /// closing the installer for sure
        /// </summary>
        void ExitApproved(string windowName);

        /// <summary>
        /// the actual installation started
        /// </summary>
        void InstallClicked(object parameters);

        /// <summary>
        /// we got a known error (not a crash)
        /// </summary>
        void ErrorHelpClicked(string helpType);

        /// <summary>
        /// user running 32 bit on 64 bit os.
        /// </summary>
        void UserOn32BitOSArchitecture();

        /// <summary>
        /// disallow insider windows
        /// </summary>
        void OSInsiderUnsupported();

        /// <summary>
        /// Click manage a CMP on the installer window. Generally open the CMP at its default state.
        /// </summary>
        void ManageCmpClicked();

        /// <summary>
        /// Simple view. Can happen periodically (re-open the window).
        /// </summary>
        void ManageCmpViewed();

        /// <summary>
        /// No CMP, a predetermined consent is being accepted.
        /// </summary>
        void CmpDefaultChanged();

        /// <summary>
        /// Manage purposes. No consents clicked yet.
        /// </summary>
        /// <param name="parameters"></param>
        void CmpPurposesManagement(object parameters);

        /// <summary>
        /// A CMP set or default set of consents has been accepted and installed. Install is coming up.
        /// </summary>
        void CmpAcceptInstallClick(object parameters);

        /// <summary>
        /// option and action are passed on as given; extensionId names the recommended extension.
        /// </summary>
        void ContentRecommendation(int option, string action, string extensionId);

        /// <summary>
        /// Carries two extension ids, one tied to the recommendation and one to the extension
        /// itself, plus the game id.
        /// </summary>
        void ContentRecommendationImpression(string CRIextensionId, string extensionId, int gameId);
    }
}
