using GarleTro.Enums;

namespace GarleTro.DownloadHelpers
{
    /// <summary>
    /// The default-extensions step: nothing is left to fetch by then, so Begin reports it done
    /// and moves the installer on (to InstalledSuccessfully).
    /// </summary>
    public class DownloadDefaultExtensionHelper : DownloadHelper
    {
        public DownloadDefaultExtensionHelper(IxneviaInstaller installer, eInstallerState nextState)
            : base(installer, nextState)
        {
        }

        public void Begin()
        {
            Finish();
        }
    }
}
