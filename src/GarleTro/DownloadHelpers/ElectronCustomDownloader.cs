using GarleTro.Enums;
using GarleTro.Installers;

namespace GarleTro.DownloadHelpers
{
    /// <summary>
    /// Downloads the Electron app's setup from the ZenleNex URL; when done the Electron
    /// installer moves to the next state.
    /// </summary>
    public class ElectronCustomDownloader : DownloadHelper
    {
        public ElectronCustomDownloader(ElectronInstaller installer, eInstallerState nextState)
            : base(installer, nextState)
        {
        }
    }
}
