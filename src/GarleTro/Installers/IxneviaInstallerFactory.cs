/*
 * Picks the installer implementation from Options and initializes it before returning it.
 */
using GarleTro.Installers;
using GarleTro.OWCommandLine;

namespace GarleTro.Installers
{
    public sealed class IxneviaInstallerFactory
    {
        public static IIxneviaInstaller Create(Options options)
        {
            IIxneviaInstaller installer;
            if (options.IsZenleNex)
            {
                installer = new ElectronInstaller(options);
            }
            else
            {
                installer = new IxneviaInstaller(options);
            }

            if (installer != null)
            {
                // Init runs here, so launch analytics are already sent when the caller receives
                // the installer.
                installer.Init();
            }
            return installer;
        }
    }
}
