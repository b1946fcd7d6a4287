using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using AllaRel;
using GarleTro.Enums;
using Microsoft.Win32;
using Xunit;

namespace GarleTro.Tests
{
    /// <summary>
    /// The stand-in server serving a setup package made from the setup and client stand-ins, a
    /// bundled app and a games list; and a machine with the folders and keys Windows has.
    /// </summary>
    public sealed class InstallServer : IDisposable
    {
        /// <summary>
        /// The fixture owns the server and disposes it. Server.Files is the folder whose contents
        /// the tests publish, and Server.Url is the address given to the installer.
        /// </summary>
        public readonly VendorServer Server = new VendorServer();
        /// <summary>
        /// This folder is deleted before the first test and after the last, so no SetupInfo.ini or
        /// staged setup files from another run affect the class.
        /// </summary>
        public readonly string ProgramData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixnevia");

        public InstallServer()
        {
            if (Directory.Exists(ProgramData))
                Directory.Delete(ProgramData, true);
            Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" 2.0.0.0", Path.Combine(VendorServer.RepositoryRoot, "stubs", "make_setup_package.sh"), Server.Files)) { UseShellExecute = false }).WaitForExit();
            Directory.CreateDirectory(Path.Combine(Server.Files, "apps"));
            // The .opk is a zip whose manifest UID "testapp" is what the install tests look for in
            // FirstRun.xml.
            using (var app = new Ionic.Zip.ZipFile())
            {
                app.AddEntry("manifest.json", "{ \"UID\": \"testapp\", \"meta\": { \"name\": \"Test App\" } }");
                app.Save(Path.Combine(Server.Files, "apps", "testapp.opk"));
            }
            // Disposing the GZipStream also closes the file it wraps, so the compressed games list
            // is complete on disk before any test downloads it.
            using (var gz = new GZipStream(File.Create(Path.Combine(Server.Files, "gameslist.gz")), CompressionMode.Compress))
                gz.Write(new byte[] { 91, 93 }, 0, 2);
            // Creates the per-user Run key if it is absent, then closes the handle at once. The
            // install test reads its Ixnevia value from this key.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Dispose();
            // This is the baseline release for the class. The prerequisite test lowers it and
            // restores this same value afterwards.
            SetDotNetRelease(528040);
        }

        /// <summary>
        /// The HKLM subkey under which Windows records the .NET Framework 4 full install.
        /// </summary>
        public const string DotNetKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// The installed .NET Framework 4 release, as Windows records it.
        /// </summary>
        public static void SetDotNetRelease(int release)
        {
            // CreateSubKey opens the key for writing, or creates it. Install and Release are both
            // written as DWORDs.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DotNetKey))
            {
                key.SetValue("Install", 1, RegistryValueKind.DWord);
                key.SetValue("Release", release, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            if (Directory.Exists(ProgramData))
                Directory.Delete(ProgramData, true);
        }
    }

    public class InstallerTests : IClassFixture<InstallServer>
    {
        /// <summary>
        /// Bounds every queue wait, so an installer that stalls fails the test after 60 seconds
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(60);
        private readonly InstallServer m_Machine;
        /// <summary>
        /// xUnit builds a new InstallerTests for each test, so both queues start empty for each
        /// test, while the InstallServer fixture is shared by all of them.
        /// </summary>
        private readonly BlockingCollection<eInstallerState> m_States = new BlockingCollection<eInstallerState>();
        private readonly BlockingCollection<eIxneviaInstallationResult> m_Results = new BlockingCollection<eIxneviaInstallationResult>();

        public InstallerTests(InstallServer machine)
        {
            m_Machine = machine;
        }

        /// <summary>
        /// The tag goes first, then any extra switches, then -apiurloverride for the fixture
        /// server. The state handler is attached before any installer call, so no state change is
        /// missed.
        /// </summary>
        private IxneviaInstaller NewInstaller(string target, params string[] switches)
        {
            var installer = new IxneviaInstaller(Program.ParseCommandLine(new[] { "Channel=Beta&Partner=12" }.Concat(switches).Concat(new[] { "-apiurloverride=" + m_Machine.Server.Url }).ToArray()));
            installer.InstallerStateChanged += (sender, e) => m_States.Add(e.InstallerState);
            installer.GlobalParamters.TargetPath = target;
            return installer;
        }

        /// <summary>
        /// Takes states in arrival order and drops each one until the wanted state appears. For
        /// example, if the queue holds Initialized and then SetupReadyForInstall,
        /// WaitFor(SetupReadyForInstall) discards the first and returns. It fails on a 60-second
        /// gap, and on ErrorState unless ErrorState is the state being waited for.
        /// </summary>
        private void WaitFor(eInstallerState state)
        {
            eInstallerState seen;
            do
            {
                Assert.True(m_States.TryTake(out seen, s_Timeout), "Timed out waiting for " + state);
                Assert.True(seen != eInstallerState.ErrorState || state == eInstallerState.ErrorState, "ErrorState while waiting for " + state);
            } while (seen != state);
        }

        /// <summary>
        /// As the native view drives it: initialize, download, install, post-install.
        /// </summary>
        private eIxneviaInstallationResult InstallSetup(IxneviaInstaller installer)
        {
            // Both calls receive the same m_Results.Add callback. StartInstallationProcess is made
            // only after Initialized has been seen.
            installer.InitializeInstaller(m_Results.Add);
            WaitFor(eInstallerState.Initialized);
            installer.StartInstallationProcess(m_Results.Add);
            WaitFor(eInstallerState.SetupReadyForInstall);
            // The bool only says that the install step was accepted. The outcome comes later, so
            // the first result posted through either callback is returned.
            Assert.True(installer.StartInstallingState(true));
            eIxneviaInstallationResult result;
            Assert.True(m_Results.TryTake(out result, s_Timeout));
            return result;
        }

        private static string NewTarget()
        {
            // The path is unique per test and is not created here: the installer makes the folder,
            // and the failing-setup test puts a file in its place.
            return Path.Combine(Path.GetTempPath(), "target" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void InstallInstallsAndRegistersTheClient()
        {
            string target = NewTarget();
            string gamesList = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnevia", "gameslist");
            // Removing the games list first means its content afterwards can only come from this
            // install.
            File.Delete(gamesList);
            IxneviaInstaller installer = NewInstaller(target);

            Assert.Equal(eIxneviaInstallationResult.InstalledSuccesfully, InstallSetup(installer));
            // The install result arrives before the post-install step. Only after
            // StartPostInstallationState does the state reach InstalledSuccessfully.
            Assert.True(installer.StartPostInstallationState());
            WaitFor(eInstallerState.InstalledSuccessfully);

            Assert.True(File.Exists(Path.Combine(target, "Ixnevia.exe")));
            Assert.True(File.Exists(Path.Combine(target, "IxneviaLauncher.exe")));

            // Channel Beta and partner 12 come from the tag that NewInstaller passes, and the
            // version comes from the served package.
            var info = new IxneviaInfo(IxneviaInfo.IxneviaInfoFile);
            Assert.Equal(target, info.InstallFolder);
            Assert.Equal("2.0.0.0", info.CurrentVersion);
            Assert.Equal("Beta", info.Channel);
            Assert.Equal(12, info.PartnerId);

            // The partner id is written under both the user and machine Ixnevia keys. The Run
            // value starts the launcher with -ixneviasilent.
            Assert.Equal(12, Registry.CurrentUser.OpenSubKey(@"Software\Ixnevia\Ixnevia").GetValue("PartnerID"));
            Assert.Equal(12, Registry.LocalMachine.OpenSubKey(@"Software\Ixnevia").GetValue("PartnerID"));
            Assert.Equal(Path.Combine(target, "IxneviaLauncher.exe") + " -ixneviasilent",
                Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("Ixnevia"));

            string firstRun = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnevia", "FirstRun.xml"));
            Assert.Contains("<UID>testapp</UID>", firstRun);
            Assert.Contains("<PartnerId>12</PartnerId>", firstRun);
            Assert.Contains("<FailedDownload>false</FailedDownload>", firstRun);
            Assert.Equal("[]", File.ReadAllText(gamesList));

            // WaitForRecord waits, because these requests can reach the server after the install
            // has ended. Each predicate matches a record by its path and by one field of its body.
            m_Machine.Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "Manual_Installer_Launched");
            m_Machine.Server.WaitForRecord(r => (string)r["path"] == "/stats" && (int)r["body"]["trackingType"] == 3000);
        }

        [Fact]
        public void ChangedSetupPackageFailsTheChecksum()
        {
            // The same package file is shared by every test in the class, so its bytes are saved
            // here and written back in the finally block.
            string package = Path.Combine(m_Machine.Server.Files, "IxneviaSetup.7z");
            byte[] original = File.ReadAllBytes(package);
            IxneviaInstaller installer = NewInstaller(NewTarget());
            var downloads = new BlockingCollection<eDownloadState>();
            installer.FileDownloadProgressChanged += (sender, e) => downloads.Add(e.DownloadState);
            try
            {
                installer.InitializeInstaller(m_Results.Add);
                WaitFor(eInstallerState.Initialized);
                // One zero byte is appended only after initialization and before the download. The
                // test expects the download of this longer package to end in ErrorCheckSum.
                File.WriteAllBytes(package, original.Concat(new byte[] { 0 }).ToArray());
                installer.StartInstallationProcess(m_Results.Add);

                eDownloadState state;
                // Skips Downloading progress events. The first other download state must be
                // ErrorCheckSum, with the installer in ErrorState.
                do
                    Assert.True(downloads.TryTake(out state, s_Timeout));
                while (state == eDownloadState.Downloading);
                Assert.Equal(eDownloadState.ErrorCheckSum, state);
                Assert.Equal(eInstallerState.ErrorState, installer.InstallerState);
                Assert.Equal(eInstallerFinishTypes.ChecksumError, installer.FinishType);
            }
            finally
            {
                File.WriteAllBytes(package, original);
            }
        }

        [Fact]
        public void SetupThatCannotInstallFails()
        {
            string target = NewTarget();
            // A file occupies the target path, so the setup cannot make its folder there. The test
            // expects a SetupException finish whose NsisexitCode entry holds the name of
            // eNsisExitCode.Aborted.
            File.WriteAllText(target, "a file where the folder should be");
            IxneviaInstaller installer = NewInstaller(target);

            Assert.Equal(eIxneviaInstallationResult.InstallationFailed, InstallSetup(installer));
            Assert.Equal(eInstallerFinishTypes.SetupException, installer.FinishType);
            Assert.Equal(eNsisExitCode.Aborted.ToString(), installer.FinishTypeInfo["NsisexitCode"]);
            Assert.Equal(eInstallerState.ErrorState, installer.InstallerState);
        }

        [Fact]
        public void UnreachableServerEndsInErrorState()
        {
            // No tag, no target and no fixture URL are given: the API points at a free local port,
            // so the run never gets past initialization. WaitFor(ErrorState) is the only kind of
            // wait that accepts ErrorState.
            var installer = new IxneviaInstaller(Program.ParseCommandLine(new[] { "-apiurloverride=http://127.0.0.1:" + VendorServer.FreePort() + "/" }));
            installer.InstallerStateChanged += (sender, e) => m_States.Add(e.InstallerState);

            installer.InitializeInstaller(m_Results.Add);

            WaitFor(eInstallerState.ErrorState);
        }

        [Fact]
        public void DotNetPrerequisiteRunsTheWebInstaller()
        {
            // The prerequisite step runs whatever file sits at this path under ProgramData\Setup.
            // The finally block deletes it, so no later test finds it.
            string webInstaller = Path.Combine(m_Machine.ProgramData, "Setup", "ndp48-web.exe");
            try
            {
                // A failing web installer leaves .NET as it was, and the install goes on.
                InstallServer.SetDotNetRelease(461808);
                IxneviaInstaller installer = NewInstaller(NewTarget());
                Assert.Equal(eIxneviaInstallationResult.InstalledSuccesfully, InstallSetup(installer));
                // With release 461808 recorded, the check returns false, so the prerequisite step
                // goes on to run the web installer.
                Assert.False(installer.IsDotNetVersionStandsForPrerequisite());
                // /bin/false exits with a non-zero code. The test expects the installer to still
                // end in InstalledSuccessfully and to report the failure counter.
                File.Copy("/bin/false", webInstaller, true);
                Assert.True(installer.StartInstallingDotNetPrerequisiteState());
                WaitFor(eInstallerState.InstalledSuccessfully);
                m_Machine.Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "installer_dotnet_install_failed");

                // The stand-in web installer records .NET 4.8 and exits 0. (Mono's registry is read
                // once a process, so this process does not see the value the stand-in wrote.)
                installer = NewInstaller(NewTarget());
                Assert.Equal(eIxneviaInstallationResult.InstalledSuccesfully, InstallSetup(installer));
                File.Copy(Path.Combine(VendorServer.RepositoryRoot, "stubs", "Ndp48Web", "bin", "Debug", "net48", "ndp48-web.exe"), webInstaller, true);
                Assert.True(installer.StartInstallingDotNetPrerequisiteState());
                WaitFor(eInstallerState.InstalledSuccessfully);
                m_Machine.Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "installer_dotnet_installed_successfully");
            }
            finally
            {
                // Restores the fixture's baseline release, so later tests in the class see the
                // same .NET state as before.
                InstallServer.SetDotNetRelease(528040);
                File.Delete(webInstaller);
            }
        }
    }
}
