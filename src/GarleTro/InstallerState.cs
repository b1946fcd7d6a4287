/*
 * Declares the named states that an installer state value can take.
 */
using System.Windows.Forms;
using System.Security.Cryptography;

namespace GarleTro
{
    public enum InstallerState
    {
        /// <summary>
        /// Idle is the default value, since it is the first member.
        /// </summary>
        Idle,
        FetchingMSILink,
        FetchingGameslistLink,
        DownloadingGamesList,
        Initialized,
        ErrorState
    }
}
