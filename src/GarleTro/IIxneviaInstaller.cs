/*
 * The surface through which the download helpers, the web-view windows and the page's scripting
 * objects drive one install; WebViewController hands the same installer to every window and
 * scripting object it builds.
 */
using System;
using System.Collections.Generic;
using GarleTro.Enums;
using GarleTro.Installers;
using GarleTro.OWCommandLine;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;

namespace GarleTro
{
    /// <summary>
    /// An installer as the windows, the page's API and the state machine drive it: the client's
    /// (IxneviaInstaller) or the Electron one (ElectronInstaller).
    /// </summary>
    public interface IIxneviaInstaller
    {
        event EventHandler<EventArgs> ShuttingDown;
        event EventHandler<FileDownloadProgressEventArgs> FileDownloadProgressChanged;
        event EventHandler<InstallerStateChangedEventArgs> InstallerStateChanged;

        /// <summary>
        /// Download helpers report through it, such as the setup download's rate and bytes and
        /// which bundled app failed.
        /// </summary>
        IxneviaInstallerAnalytics Analytics { get; }
        Options Options { get; }
        InstallerParamters GlobalParamters { get; }
        /// <summary>
        /// DownloadHelper.Finish assigns its NextState here, which is how each finished download
        /// moves the install on to the next state.
        /// </summary>
        eInstallerState InstallerState { get; set; }
        /// <summary>
        /// DownloadSetupHelper sets ChecksumError, SetupExtractError or DownloadFailed when the
        /// setup package cannot be used.
        /// </summary>
        eInstallerFinishTypes FinishType { get; set; }
        Dictionary<string, string> FinishTypeInfo { get; }
        Dictionary<string, BundledApp> BundledAppsData { get; }
        ContentRecommendation ContentRecommendation { get; }
        List<string> RecommendedAppsToInstall { get; }
        Dictionary<string, double> StateTimes { get; }
        string DefaultInstallLocation { get; }
        bool IsAlreadyInstalled { get; }
        bool VideoEncoderSupport { get; }
        bool IsdotNetSetup { get; }

        void Init();
        void InitializeInstaller(InstallIxneviaSetupCallback i_Callback = null);
        void StartInstallationProcess(InstallIxneviaSetupCallback i_Callback);
        bool StartInstallingState(bool skipClientRunningTest, ClientRunningCallback callback = null);
        bool StartInstallingDotNetPrerequisiteState();
        bool StartPostInstallationState();
        bool IsDotNetVersionStandsForPrerequisite();
        void ExitReporting(ExitReason exitReason);
        void LaunchIxneviaAndCloseInstallerAsync(bool i_Silent);
        void ReGenerateFirstRunXmlAsync();
        void AddFailedBundledApp(string extensionId);
    }
}
