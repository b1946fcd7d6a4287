/*
 * Builds the installer page's API the way the program does, through command-line parsing, the
 * installer factory, WebViewController and its scripting objects, all against the InstallServer
 * fixture. Most tests call page.control.Execute and poll CurrentState through idle, initialized,
 * setup_installed and installed_successfully, with Reset taking a failed run back to idle. Others
 * check which files the page may read, its shortcut options, unknown windows and manifest reading.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GarleTro.Installers;
using GarleTro.NormeTra;
using GarleTro.OWCommandLine;
using GarleTro.WebApp.API;
using GarleTro.WebApp.Manifest;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarleTro.Tests
{
    /// <summary>
    /// The page's API as WebViewController builds it, against the stand-in server. Under Mono the
    /// browser control reports version 4, so the controller's main window is refused and the
    /// delegate's fallback is called; the scripting objects are the controller's own.
    /// </summary>
    public class WebViewTests : IClassFixture<InstallServer>
    {
        private readonly InstallServer m_Machine;

        public WebViewTests(InstallServer machine)
        {
            m_Machine = machine;
        }

        /// <summary>
        /// Test delegate with no main window. It counts the controller's fallbacks so tests can see
        /// how many loads failed.
        /// </summary>
        internal sealed class WindowManager : IInstallerWindowWebViewDelegate
        {
            public int FailedToLoad;
            public InstallerWindowWebView GetMainWindow() { return null; }
            public void OnFailedToLoadWebApp() { FailedToLoad++; }
            public void OpenWindow(string windowName) { }
            public void OpenWindowWithParams(string windowName, string argsString) { }
        }

        /// <summary>
        /// The page's API for a run with these arguments, as the program builds it: the factory's
        /// installer, a WebViewController and the scripting objects it makes for a window.
        /// </summary>
        internal static ScriptingObjectMain OpenPage(string[] args, out IIxneviaInstaller installer, out WebViewController controller, out WindowManager manager)
        {
            // The same options and installer go into both the controller and the window, so the
            // scripting objects act on the installer the test gets back.
            Options options = Program.ParseCommandLine(args);
            installer = IxneviaInstallerFactory.Create(options);
            manager = new WindowManager();
            controller = new WebViewController(manager, options, installer);
            ScriptingObjectMain page = controller.CreateScriptingObject(new InstallerWindowWebView(options, installer, manager));
            // The windows installed WinForms' context on this thread, which has no message loop
            // to run the downloads' callbacks (the program's UI thread has).
            SynchronizationContext.SetSynchronizationContext(null);
            return page;
        }

        private ScriptingObjectMain NewPage(out IIxneviaInstaller installer, out WebViewController controller, out WindowManager manager)
        {
            // Deleting SetupInfo.ini under the fixture's ProgramData keeps any earlier test's file
            // out of the new page.
            File.Delete(Path.Combine(m_Machine.ProgramData, "Setup", "SetupInfo.ini"));
            // The override sends API calls to the fixture's vendor server.
            return OpenPage(new[] { "Channel=Beta&Partner=12", "-apiurloverride=" + m_Machine.Server.Url }, out installer, out controller, out manager);
        }

        private static void WaitForState(ScriptingObjectMain page, string state)
        {
            // Up to 600 polls 100 ms apart, one minute in all. The assert then shows the expected
            // and actual state if the state never arrived.
            for (int i = 0; i < 600 && page.control.CurrentState != state; i++)
                Thread.Sleep(100);
            Assert.Equal(state, page.control.CurrentState);
        }

        private static string Install(ScriptingObjectMain page, IIxneviaInstaller installer)
        {
            string target = Path.Combine(Path.GetTempPath(), "web" + Guid.NewGuid().ToString("N"));
            Assert.True(page.control.SetGlobalParameters(new
            {
                targetDirectory = target,
                createIxneviaDesktopIcon = false,
                createAppDesktopIcon = false,
                startIxneviaOnStartup = true,
                cleanPrevInstalledDataAndSettings = false,
                language = "en"
            }));
            Assert.Equal(target, installer.GlobalParamters.TargetPath);
            // Each Execute is waited out before the next: idle to initialized, then on to
            // setup_installed.
            Assert.True(page.control.Execute());
            WaitForState(page, "initialized");
            Assert.True(page.control.Execute());
            WaitForState(page, "setup_installed");
            return target;
        }

        [Fact]
        public void PageInstallsThroughTheStateMachine()
        {
            IIxneviaInstaller installer;
            WebViewController controller;
            WindowManager manager;
            ScriptingObjectMain page = NewPage(out installer, out controller, out manager);

            // The main window was refused while the page was built, so the fallback has already
            // run once.
            Assert.Null(controller.MainWindow);
            Assert.Equal(1, manager.FailedToLoad);
            Assert.Equal("idle", page.control.CurrentState);
            string target = Install(page, installer);
            // The third step, without the .NET installer, reaches installed_successfully and
            // leaves the launcher in the target folder.
            Assert.True(page.control.Execute(new { runDotNetInstaller = false }));
            WaitForState(page, "installed_successfully");

            Assert.True(File.Exists(Path.Combine(target, "IxneviaLauncher.exe")));
            Assert.Equal(eInstallerFinishTypes.InstalledSuccesfully, installer.FinishType);
        }

        [Fact]
        public void PageRunsTheDotNetInstallerWhenAsked()
        {
            string webInstaller = Path.Combine(m_Machine.ProgramData, "Setup", "ndp48-web.exe");
            // Sets a lower .NET release value than the 528040 restored in finally. The test
            // expects the .NET installer step to run and report a counter.
            InstallServer.SetDotNetRelease(461808);
            try
            {
                IIxneviaInstaller installer;
                WebViewController controller;
                WindowManager manager;
                ScriptingObjectMain page = NewPage(out installer, out controller, out manager);
                Install(page, installer);
                // The web installer is copied into ProgramData\Setup only after the first two
                // steps, just before the step that runs it.
                File.Copy(Path.Combine(VendorServer.RepositoryRoot, "stubs", "Ndp48Web", "bin", "Debug", "net48", "ndp48-web.exe"), webInstaller, true);

                Assert.True(page.control.Execute(new { runDotNetInstaller = true }));

                WaitForState(page, "installed_successfully");
                m_Machine.Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "installer_dotnet_installed_successfully");
            }
            finally
            {
                // Restored and deleted even on failure, so later tests keep the usual release and
                // have no web installer.
                InstallServer.SetDotNetRelease(528040);
                File.Delete(webInstaller);
            }
        }

        [Fact]
        public void FailedDownloadCanBeResetAndRetried()
        {
            IIxneviaInstaller installer;
            WebViewController controller;
            WindowManager manager;
            ScriptingObjectMain page = NewPage(out installer, out controller, out manager);
            string package = Path.Combine(m_Machine.Server.Files, "IxneviaSetup.7z");
            byte[] original = File.ReadAllBytes(package);
            try
            {
                Assert.True(page.control.Execute());
                WaitForState(page, "initialized");
                // The package gets one extra zero byte only after initialization, so the second
                // step downloads a different file than before. The installer is expected to end up
                // in ErrorState.
                File.WriteAllBytes(package, original.Concat(new byte[] { 0 }).ToArray());
                Assert.True(page.control.Execute());
                for (int i = 0; i < 600 && installer.InstallerState != Enums.eInstallerState.ErrorState; i++)
                    Thread.Sleep(100);
                Assert.Equal(Enums.eInstallerState.ErrorState, installer.InstallerState);
                // While in the error state, Execute with retry false is refused.
                Assert.False(page.control.Execute(new { retry = false }));
            }
            finally
            {
                // The fixture's files are shared by the class's tests, so the original package is
                // always put back.
                File.WriteAllBytes(package, original);
            }

            // Reset works once and returns to idle. A second Reset on an idle page returns false.
            // Execute with retry true then initializes again.
            Assert.True(page.control.Reset());
            Assert.Equal("idle", page.control.CurrentState);
            Assert.False(page.control.Reset());
            Assert.True(page.control.Execute(new { retry = true }));
            WaitForState(page, "initialized");
        }

        [Fact]
        public void PageReadsOnlyFilesOfTheApp()
        {
            IIxneviaInstaller installer;
            WebViewController controller;
            WindowManager manager;
            ScriptingObjectMain page = NewPage(out installer, out controller, out manager);

            // Only files inside the app folder can be read. A relative path leading out of it, or
            // an absolute path, gives an empty string.
            Assert.Contains("\"windows\"", page.utils.GetFileContent("manifest.json"));
            Assert.Equal(string.Empty, page.utils.GetFileContent("../GarleTro.exe.config"));
            Assert.Equal(string.Empty, page.utils.GetFileContent("/etc/hostname"));
        }

        [Fact]
        public void PageHidesOnlyTheShortcutWhoseOptionIsSet()
        {
            IIxneviaInstaller installer;
            WebViewController controller;
            WindowManager manager;
            ScriptingObjectMain page = OpenPage(new[] { "Channel=Beta&Partner=12", "-apiurloverride=" + m_Machine.Server.Url, "-disableappshortcut" }, out installer, out controller, out manager);

            // UIElementOptions is a JSON string, and -disableappshortcut clears only appShortcut.
            JObject elements = JObject.Parse((string)page.information.UIElementOptions);
            Assert.True((bool)elements["desktopShortcut"]);
            Assert.False((bool)elements["appShortcut"]);
        }

        [Fact]
        public void OpeningAnUnknownWindowOpensNothing()
        {
            IIxneviaInstaller installer;
            WebViewController controller;
            WindowManager manager;
            NewPage(out installer, out controller, out manager);

            // The count stays at the one from construction, so "cmp" doesn't trigger the fallback
            // again. An unknown name is only logged, and the test reads that back from the file
            // logger's file.
            controller.OpenWindow("cmp");
            Assert.Equal(1, manager.FailedToLoad);
            controller.OpenWindow("nosuchwindow");
            Assert.Contains("No window named nosuchwindow", File.ReadAllText(((IxneVia.Client.CommonUtils.Logging.FileLogger)IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger()).FileName));
        }

        [Fact]
        public void ManifestMissingOrWithoutWindowsGivesNoWindows()
        {
            string folder = Path.Combine(Path.GetTempPath(), "manifest" + Guid.NewGuid().ToString("N"));
            string current = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(Path.Combine(folder, "app"));
            // The current directory is process-wide, so finally restores it.
            Directory.SetCurrentDirectory(folder);
            try
            {
                // AppManifest reads folder/app/manifest.json. No file, or a file without windows,
                // gives null; each window's file resolves under the app folder.
                Assert.Null(new AppManifest(folder).RetreiveWindows());
                File.WriteAllText(Path.Combine(folder, "app", "manifest.json"), "{ \"app_version\": \"1\" }");
                Assert.Null(new AppManifest(folder).RetreiveWindows());
                File.WriteAllText(Path.Combine(folder, "app", "manifest.json"), "{ \"windows\": { \"main\": { \"file\": \"main.html\" } } }");
                Assert.Equal(Path.Combine(folder, "app", "main.html"), new AppManifest(folder).RetreiveWindows()["main"].IndexFile);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }
    }
}
