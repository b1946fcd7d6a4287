using IxneVia.Client.CommonUtils.Utils;

namespace GarleTro.Installers
{
    /// <summary>
    /// The choices an install runs with: where to install, the shortcuts and start-up entry, the
    /// user's consent and the experiments.
    /// </summary>
    public class InstallerParamters
    {
        public string TargetPath { get; set; }
        public bool CreateIxneviaDesktopShortcut { get; set; } = true;
        public bool CreateAppDesktopShortcut { get; set; } = true;
        public bool LaunchOnWindowsStarts { get; set; } = true;
        public bool CleanPreviousSettings { get; set; }
        public string CmpString { get; set; }
        public int UserConsentTime { get; set; }
        public SerializableDictionary<string, string> Experiments { get; set; } = new SerializableDictionary<string, string>();
    }
}
