/*
 * These tests run the built GarleTro.exe as a separate Mono process from a fresh temp copy. In
 * each copy's config, the empty URL settings are filled in with a chosen server address.
 * PROGRAMFILES(X86) points each run at a new temp folder, so every client install lands somewhere
 * unused. Outcomes are read back from files (launches.txt under that folder, FirstRun.xml in local
 * app data, SetupInfo.ini in ProgramData) and from the server's recorded requests. Offline runs
 * use a folder that NewOfflineFolder fills with setup and client executables, a version file, an
 * app package and FirstRun.xml. One test runs Program.Main in this process and presses the view's
 * finish button through reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarleTro.Tests
{
    /// <summary>
    /// The start command as a user runs it: GarleTro.exe under Mono (the window under Xvfb), its
    /// settings pointed at the stand-in server.
    /// </summary>
    public class ProgramRunTests : IClassFixture<InstallServer>
    {
        private readonly InstallServer m_Machine;

        public ProgramRunTests(InstallServer machine)
        {
            m_Machine = machine;
        }

        /// <summary>
        /// Runs a copy of the program whose settings point at the server URL; returns the exit code.
        /// </summary>
        private int Run(string serverUrl, string programFiles, params string[] args)
        {
            // A client the setup recorded earlier would be installed over instead.
            File.Delete(Path.Combine(m_Machine.ProgramData, "Setup", "SetupInfo.ini"));
            // Every call gets its own copy of the program, so config edits never carry over from
            // one run to the next.
            return RunApp(NewApp(), serverUrl, programFiles, args);
        }

        /// <summary>
        /// A folder holding a copy of the built program.
        /// </summary>
        private static string NewApp()
        {
            // The GUID keeps copies from different runs apart.
            string app = Path.Combine(Path.GetTempPath(), "app" + Guid.NewGuid().ToString("N"));
            string built = Path.Combine(VendorServer.RepositoryRoot, "src", "GarleTro", "bin", "Debug", "net48");
            Directory.CreateDirectory(app);
            // Only top-level files of the build output are copied; subfolders are not.
            foreach (string file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            return app;
        }

        private static int RunApp(string app, string serverUrl, string programFiles, params string[] args)
        {
            string config = Path.Combine(app, "GarleTro.exe.config");
            string text = File.ReadAllText(config);
            foreach (string name in new[] { "InstallApiUrl", "AnalyticsUrl", "AnalyticsNewUrl", "TrackingUrl", "GoogleAnalyticsUrl" })
                text = Regex.Replace(text, "(<setting name=\"" + name + "\" serializeAs=\"String\">\\s*)<value\\s*/>",
                    "$1<value>" + serverUrl + (name == "GoogleAnalyticsUrl" ? "__utm.gif" : "") + "</value>");
            File.WriteAllText(config, text);

            // Each argument is wrapped in quotes, and "{app}" is replaced with the copy's folder,
            // so -setuppath={app}/GarleTro.exe names the executable inside this copy.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(app, "GarleTro.exe") + "\" " + string.Join(" ", args.Select(arg => "\"" + arg.Replace("{app}", app) + "\"")))
            {
                UseShellExecute = false
            };
            // Client installs go under this folder. MONO_IOMAP=all makes Mono map Windows-style
            // paths, including backslashes and letter case, onto the file system.
            start.EnvironmentVariables["PROGRAMFILES(X86)"] = programFiles;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // A two-minute bound, so a run that never exits fails the test.
                Assert.True(process.WaitForExit(120000), "The installer did not exit");
                return process.ExitCode;
            }
        }

        private static string FirstRunXml
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnevia", "FirstRun.xml"); }
        }

        [Fact]
        public void SilentRunInstallsLaunchesTheClientAndExits()
        {
            string programFiles = Path.Combine(Path.GetTempPath(), "pf" + Guid.NewGuid().ToString("N"));

            // The expected launch line names Ixnevia.exe and, after a tab, the silent arguments.
            // Single means the client was launched exactly once.
            Assert.Equal(0, Run(m_Machine.Server.Url, programFiles, "Channel=Beta&Partner=12", "-silent"));

            Assert.Equal("Ixnevia.exe\t-silent -ixneviasilent -frominstaller", File.ReadAllLines(Path.Combine(programFiles, "Ixnevia", "launches.txt")).Single());
            Assert.Contains("<UID>testapp</UID>", File.ReadAllText(FirstRunXml));
            m_Machine.Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "Silent_Finish_InstalledSuccesfully");
        }

        [Fact]
        public void HeadlessRunAddsTheHeadlessExperiment()
        {
            string programFiles = Path.Combine(Path.GetTempPath(), "pf" + Guid.NewGuid().ToString("N"));
            // This file is published by the server only while the headless run lasts. The finally
            // block deletes it, so other runs receive no experiments.
            string experiments = Path.Combine(m_Machine.Server.Files, "experiments.json");
            File.WriteAllText(experiments, "{ \"headless\": \"true\", \"onboarding\": \"b\" }");
            try
            {
                Assert.Equal(0, Run(m_Machine.Server.Url, programFiles, "Channel=Beta&Partner=12", "-headless", "-apiurloverride=" + m_Machine.Server.Url));
            }
            finally
            {
                File.Delete(experiments);
            }

            Assert.Equal("Ixnevia.exe\t-silent -ixneviasilent -frominstaller", File.ReadAllLines(Path.Combine(programFiles, "Ixnevia", "launches.txt")).Single());
            string firstRun = File.ReadAllText(FirstRunXml);
            // FirstRun.xml lists the experiment names served in experiments.json.
            Assert.Contains("<string>headless</string>", firstRun);
            Assert.Contains("<string>onboarding</string>", firstRun);
        }

        [Fact]
        public void SilentRunWithTheServerDownEndsWithoutInstalling()
        {
            string programFiles = Path.Combine(Path.GetTempPath(), "pf" + Guid.NewGuid().ToString("N"));

            // The exit code is not checked. The test only requires that no Ixnevia folder appears,
            // meaning nothing was installed.
            Run("http://127.0.0.1:" + VendorServer.FreePort() + "/", programFiles, "Channel=Beta&Partner=12", "-silent");

            Assert.False(Directory.Exists(Path.Combine(programFiles, "Ixnevia")));
        }

        /// <summary>
        /// An offline installer folder: the program, the setup and client stand-ins, FirstRun.xml
        /// and the app it lists.
        /// </summary>
        private static string NewOfflineFolder(bool withSetup)
        {
            string app = NewApp();
            string stubs = Path.Combine(VendorServer.RepositoryRoot, "stubs");
            // With withSetup false the folder has no IxneviaSetup.exe, which makes the offline run
            // fall back to an online install.
            if (withSetup)
                File.Copy(Path.Combine(stubs, "IxneviaSetup", "bin", "Debug", "net48", "IxneviaSetup.exe"), Path.Combine(app, "IxneviaSetup.exe"));
            File.Copy(Path.Combine(stubs, "IxneviaClient", "bin", "Debug", "net48", "Ixnevia.exe"), Path.Combine(app, "Ixnevia.exe"));
            File.WriteAllText(Path.Combine(app, "version.txt"), "4.0.0.0");
            using (var opk = new Ionic.Zip.ZipFile())
            {
                opk.AddEntry("manifest.json", "{ \"UID\": \"offapp\" }");
                opk.Save(Path.Combine(app, "offapp.opk"));
            }
            // The OpkPath is relative to the folder, and partner 33 matches the tag that the
            // offline runs pass.
            File.WriteAllText(Path.Combine(app, "FirstRun.xml"),
                "<?xml version=\"1.0\"?><FirstRunData><PartnerId>33</PartnerId><AppsToInstall><BundledApp><UID>offapp</UID><OpkPath>offapp.opk</OpkPath></BundledApp></AppsToInstall></FirstRunData>");
            return app;
        }

        private static void AssertFirstRunListsTheOfflineAppOnce()
        {
            string firstRun = File.ReadAllText(FirstRunXml);
            // MatchCollection is not generic here, hence the Cast. Exactly one offapp entry means
            // the folder's FirstRun.xml was taken over without being listed twice.
            Assert.Single(Regex.Matches(firstRun, "<UID>offapp</UID>").Cast<Match>());
            Assert.Contains("<FailedDownload>false</FailedDownload>", firstRun);
        }

        [Fact]
        public void OfflineRunInstallsFromTheFolder()
        {
            // Clearing both files makes the checked FirstRun.xml come from this run only. The
            // unreachable URL means the run must succeed without any server.
            File.Delete(Path.Combine(m_Machine.ProgramData, "Setup", "SetupInfo.ini"));
            File.Delete(FirstRunXml);
            string programFiles = Path.Combine(Path.GetTempPath(), "pf" + Guid.NewGuid().ToString("N"));
            string down = "http://127.0.0.1:" + VendorServer.FreePort() + "/";

            Assert.Equal(0, RunApp(NewOfflineFolder(true), down, programFiles, "Partner=33", "-offline", "-silent", "-setuppath={app}/GarleTro.exe"));

            Assert.Equal("Ixnevia.exe\t-silent -ixneviasilent -frominstaller", File.ReadAllLines(Path.Combine(programFiles, "Ixnevia", "launches.txt")).Single());
            AssertFirstRunListsTheOfflineAppOnce();
        }

        [Fact]
        public void OfflineRunThatIsNotSilentShowsTheWindowWhoseFinishButtonLaunchesTheClient()
        {
            File.Delete(Path.Combine(m_Machine.ProgramData, "Setup", "SetupInfo.ini"));
            string programFiles = Path.Combine(Path.GetTempPath(), "pf" + Guid.NewGuid().ToString("N"));
            string app = NewOfflineFolder(true);
            // This test changes the test process's own environment, so the old value is restored
            // in the finally block.
            string programFilesBefore = Environment.GetEnvironmentVariable("PROGRAMFILES(X86)");
            Environment.SetEnvironmentVariable("PROGRAMFILES(X86)", programFiles);
            try
            {
                // The program's own start, in this process, so that the view's button can be pressed.
                var run = new Thread(() => Program.Main(new[] { "Partner=33", "-offline", "-setuppath=" + Path.Combine(app, "GarleTro.exe") })) { IsBackground = true };
                run.SetApartmentState(ApartmentState.STA);
                run.Start();
                Func<InstallerWindowNativeView> view = () => (InstallerWindowNativeView)typeof(Program).GetField("s_NativeView", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Func<Button> finish = () => (Button)typeof(InstallerWindowNativeView).GetField("btnFinish", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view());
                // Polls for up to 30 seconds (300 checks, 100 ms apart) until the static view is
                // set and its finish button has a parent.
                for (int i = 0; i < 300 && (view() == null || finish().Parent == null); i++)
                    Thread.Sleep(100);

                Assert.True(view().Visible);
                var closed = new ManualResetEvent(false);
                view().FormClosed += (sender, e) => closed.Set();
                // Invoke performs the click on the thread that owns the form.
                view().Invoke(new Action(() => finish().PerformClick()));

                // The closed view ends the program's loop (as a real run shows); in this process an
                // earlier test's WinForms use can keep Mono's quit message from that loop.
                Assert.True(closed.WaitOne(30000), "The view did not close");
                // Unlike the silent runs, the client is launched with nothing after the tab.
                Assert.Equal("Ixnevia.exe\t", File.ReadAllLines(Path.Combine(programFiles, "Ixnevia", "launches.txt")).Single());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROGRAMFILES(X86)", programFilesBefore);
            }
        }

        [Fact]
        public void OfflineRunWithoutTheSetupInstallsOnline()
        {
            File.Delete(Path.Combine(m_Machine.ProgramData, "Setup", "SetupInfo.ini"));
            string programFiles = Path.Combine(Path.GetTempPath(), "pf" + Guid.NewGuid().ToString("N"));

            Assert.Equal(0, RunApp(NewOfflineFolder(false), m_Machine.Server.Url, programFiles, "Partner=33", "-offline", "-silent", "-setuppath={app}/GarleTro.exe", "-apiurloverride=" + m_Machine.Server.Url));

            Assert.True(Directory.Exists(Path.Combine(programFiles, "Ixnevia", "2.0.0.0")));
            Assert.Single(File.ReadAllLines(Path.Combine(programFiles, "Ixnevia", "launches.txt")));
        }

        [Fact]
        public void SystemAccountRunStagesTheInstallerAndCompletionFinishesIt()
        {
            File.Delete(Path.Combine(m_Machine.ProgramData, "Setup", "SetupInfo.ini"));
            File.Delete(FirstRunXml);
            string programFiles = Path.Combine(Path.GetTempPath(), "pf" + Guid.NewGuid().ToString("N"));
            string down = "http://127.0.0.1:" + VendorServer.FreePort() + "/";

            // The system-account run only stages files: afterwards there is no FirstRun.xml and no
            // launch.
            Assert.Equal(0, RunApp(NewOfflineFolder(true), down, programFiles, "Partner=33", "-offline", "-silent", "-runassystemaccount", "-setuppath={app}/GarleTro.exe"));

            string staged = Path.Combine(m_Machine.ProgramData, "Setup", "installer");
            Assert.True(File.Exists(Path.Combine(staged, "GarleTro.exe")));
            Assert.True(File.Exists(Path.Combine(staged, "offapp.opk")));
            Assert.False(File.Exists(FirstRunXml));
            Assert.False(File.Exists(Path.Combine(programFiles, "Ixnevia", "launches.txt")));

            // The staged copy is run alone, as the Start-menu entry runs it.
            Assert.Equal(0, RunApp(staged, down, programFiles, "-completeofflineinstallation"));

            AssertFirstRunListsTheOfflineAppOnce();
            Assert.Contains("OfflineInstallationComplete=true", File.ReadAllText(Path.Combine(m_Machine.ProgramData, "Setup", "SetupInfo.ini")));
        }

        [Fact]
        public void InteractiveRunShowsTheErrorBoxWhenTheBrowserIsTooOld()
        {
            string app = NewApp();
            string log = ((IxneVia.Client.CommonUtils.Logging.FileLogger)IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger()).FileName;
            long logLength = new FileInfo(log).Length;
            // This run keeps the copy's config unchanged and does not override PROGRAMFILES(X86).
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(app, "GarleTro.exe") + "\" \"Channel=Beta&Partner=12\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // The error box is modal: the program waits on it, neither hanging elsewhere nor
                // crashing.
                Assert.False(process.WaitForExit(8000));
                process.Kill();
            }
            string written;
            // Only text written after the saved length is read. FileShare.ReadWrite allows opening
            // a file that another writer may still hold open.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(logLength, SeekOrigin.Begin);
                written = new StreamReader(stream).ReadToEnd();
            }
            Assert.Contains("WebBrowser control version: 4.0.0.0 is not supported", written);
            Assert.Contains("failed to load web app - fallback to native", written);
        }
    }
}
