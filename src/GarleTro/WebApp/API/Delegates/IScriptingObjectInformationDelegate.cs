using GarleTro.OWCommandLine;
using GarleTro.NormeTra;
using System.Linq;

namespace GarleTro.WebApp.API.Delegates
{
    /// <summary>
    /// Read-only facts about the installation and the machine that the setup page shows or uses to
    /// branch.
    /// </summary>
    public interface IScriptingObjectInformationDelegate
    {
        /// <summary>
        /// Installation option
        /// </summary>
        Options GetOptions();
        /// <summary>
        /// shown on the install dialog
        /// </summary>
        string GetInstallationTargetDirectory();

        /// <summary>
        /// Is there an ixnevia dir in the target directory and also there is an app exe in there?
        /// </summary>
        bool IsAlreadyInstalled();

        /// <summary>
        /// Answers the check behind OSInsiderUnsupported and the windows_insider analytics events.
        /// </summary>
        bool IsInsiderOSVersion();

        /// <summary>
        /// From local file, before or after install. With uninstalled apps, too.
        /// </summary>
        /// <returns></returns>
        string GetStateTimes();

        /// <summary>
        /// Get a JSON string containing the content recommendation list
        /// </summary>
        /// <returns>A JSON string with all the content recommendation</returns>
        string GetContentRecommendation();

        /// <summary>
        /// Reports whether the machine supports video encoding.
        /// </summary>
        bool VideoEncoderSupport();

        /// <summary>
        /// all the app from the installate + current
        /// </summary>
        /// <returns></returns>
        string GetExperiements();

        /// <summary>
        /// Gets a url successfully created using the link template as provided from the backend.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        string GetUrlForNotificationLink(string id);
    }
}
