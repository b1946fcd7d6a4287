using System.Linq;

namespace GarleTro.WebApp.API.Delegates
{
    /// <summary>
    /// Install-flow control called from the setup page. The bool results report whether the step
    /// was accepted.
    /// </summary>
    public interface IScriptingObjectControlDelegate
    {
        /// <summary>
        /// Read and written by the page; it should match the language reported through
        /// LanguageChanged.
        /// </summary>
        string SelectedLanguage { get; set; }

        /// <summary>
        /// Returns a JSON string containing the selected CRI extensions that user want to install
        /// Should only be called once before execute is called, once the info from here will be save and not pull agian after execute.
        /// </summary>
        /// <returns>JSON string of the selected CRI extensions</returns>
        string GetInstallCriExtensions();

        /// <summary>
        /// Set that a CRI extension should be install or not.
        /// </summary>
        /// <returns>true if could done setting install CRI extensions, else otherwise (no extention note file or already done this before)</returns>
        bool SetInstallCriExtension(string extensionId, bool install);

        /// <summary>
        /// Called by installation window with parameters from html. setof(bool, string)
        /// </summary>
        bool SetGlobalParameters(object parameters);

        /// <summary>
        /// Called to start actual program flow.
        /// </summary>
        bool Execute(object parameters);

        /// <summary>
        /// Returns to previous state in state flow.
        /// </summary>
        bool Reset();

        /// <summary>
        /// Returns current state name.
        /// </summary>
        string GetCurrentState();

        /// <summary>
        /// Clicked on to launch ixnevia after install success.
        /// </summary>
        /// <returns></returns>
        bool LaunchIxnevia();
        /// <summary>
        /// Returns whether the user has agreed to the terms, as recorded by the host.
        /// </summary>
        bool UserConsentedToTerms();

        /// <summary>
        /// Stores the consent string as given; GetCmpString returns what was saved.
        /// </summary>
        void SaveCmpString(string cmp);

        /// <summary>
        /// Expect an empty or null result if SaveCmpString has not been called yet.
        /// </summary>
        string GetCmpString();

        /// <summary>
        /// Records acceptance of the privacy policy. Nothing is returned, so the page gets no
        /// confirmation.
        /// </summary>
        void UserAcceptedPrivacyPolicy();

        /// <summary>
        /// Should be called when browsers page loading faild.
        /// </summary>
        void AppDisplayFailed();

        /// <summary>
        /// Called when dl installer has failed and user clicks "try again" - essentially redownload all.
        /// </summary>
        /// <param name="prepareBundledApps"></param>
        void PrepareDirectDownload(bool prepareBundledApps);
    }
}
