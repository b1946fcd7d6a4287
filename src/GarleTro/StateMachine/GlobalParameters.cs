/*
 * Holds install-wide choices as settable properties: target directory, language, desktop icons,
 * launch on startup and cleanup of earlier data.
 */
namespace GarleTro.StateMachine
{
    public class GlobalParameters
    {
        public string TargetDirectory { get; set; }
        public bool CreateIxneviaDesktopIcon { get; set; }
        public bool CreateAppDesktopIcon { get; set; }
        public bool StartIxneviaOnStartup { get; set; }
        public bool CleanPreviouslyInstalledDataAndSettings { get; set; }
        public string Language { get; set; }
    }
}
