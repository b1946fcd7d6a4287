/*
 * Runs the Electron install end to end through the page object. Each test opens the page with a
 * tag and flags that select ElectronInstaller, and points the setup URL at a file on the shared
 * VendorServer. It then calls the page's consent and Execute steps and polls state until the
 * install finishes or fails. Results are checked on disk (the setup's files and its argument log),
 * in the app's ow-electron.json and in the server's recorded analytics requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GarleTro.Enums;
using GarleTro.Installers;
using GarleTro.NormeTra;
using GarleTro.WebApp.API;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarleTro.Tests
{
    /// <summary>
    /// The Electron (ZenleNex) install as the page drives it, the state machine running
    /// ElectronInstaller; the stand-in server serves the Electron setup stand-in.
    /// </summary>
    public class ElectronTests : IClassFixture<VendorServer>
    {
        private readonly VendorServer m_Server;

        public ElectronTests(VendorServer server)
        {
            m_Server = server;
            // The setup program must already be built (Debug, net48); xUnit makes a new class
            // instance per test, so the copy is redone each time and overwrites the earlier one.
            File.Copy(Path.Combine(VendorServer.RepositoryRoot, "stubs", "ElectronSetup", "bin", "Debug", "net48", "ElectronSetup.exe"), Path.Combine(server.Files, "electron-setup.exe"), true);
            File.WriteAllBytes(Path.Combine(server.Files, "IxneviaSetup.7z"), new byte[] { 1 });
        }

        private ScriptingObjectMain NewPage(string setupUrl, out IIxneviaInstaller installer)
        {
            WebViewController controller;
            WebViewTests.WindowManager manager;
            // Partner=21 is what the analytics check later expects, and the extra args value
            // reappears in the setup's install.log.
            ScriptingObjectMain page = WebViewTests.OpenPage(new[] { "Extension=electronapp&Name=MyApp&Partner=21", "-iszenlenex", "-zenlenexurl=" + setupUrl,
                "-electronslientsetup", "-electronadditionalargs=--channel=beta", "-apiurloverride=" + m_Server.Url }, out installer, out controller, out manager);
            Assert.IsType<ElectronInstaller>(installer);
            return page;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 600 times at 100 ms, about a minute, then asserts once more so a timeout
            // fails the test instead of passing silently.
            for (int i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        private static void Start(ScriptingObjectMain page, string target)
        {
            // The order follows the page's flow: parameters and consent first, the first Execute
            // reaches "initialized", and only the second starts the download and setup.
            Assert.True(page.control.SetGlobalParameters(new { targetDirectory = target }));
            Assert.True(page.control.UserConsentedToTerms());
            page.control.SaveCmpString("consent-string");
            Assert.True(page.control.Execute());
            WaitFor(() => page.control.CurrentState == "initialized");
            Assert.True(page.control.Execute());
        }

        [Fact]
        public void PageInstallsTheElectronApp()
        {
            IIxneviaInstaller installer;
            ScriptingObjectMain page = NewPage(m_Server.Url + "files/electron-setup.exe", out installer);
            string target = Path.Combine(Path.GetTempPath(), "electron" + Guid.NewGuid().ToString("N"));

            Start(page, target);

            WaitFor(() => page.control.CurrentState == "installed_successfully");
            Assert.True(File.Exists(Path.Combine(target, "app.exe")));
            // The log shows the setup got the silent flags, the extra --channel=beta argument and
            // the /d= folder, in that order.
            Assert.Equal("/S --force-run --channel=beta /d=" + target, File.ReadAllText(Path.Combine(target, "install.log")).Trim());
            // The config folder is named after the tag's Extension value.
            JObject config = JObject.Parse(File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ow-electron", "electronapp", "ow-electron.json")));
            Assert.Equal("consent-string", (string)config["cmp"]["CmpString"]);
            Assert.True((int)config["cmp"]["UserConsentTime"] > 0);
            Assert.Equal(eInstallerFinishTypes.InstalledSuccesfully, installer.FinishType);

            // Its analytics carry the tag's partner, and the page got no error on the way.
            var record = m_Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "Manual_Installer_Launched" && (int)r["body"]["partnerId"] == 21);
            // The records returned by the wait must hold no error counter.
            Assert.DoesNotContain(record, r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "installer_error_message");
        }

        [Fact]
        public void FailedDownloadOrFailingSetupEndsInError()
        {
            IIxneviaInstaller installer;
            ScriptingObjectMain page = NewPage(m_Server.Url + "files/missing-setup.exe", out installer);
            Start(page, Path.Combine(Path.GetTempPath(), "electron" + Guid.NewGuid().ToString("N")));
            // The page is told (the download failure is the finish type reported) and nothing runs.
            WaitFor(() => installer.FinishType == eInstallerFinishTypes.DownloadFailed);
            // A failed download leaves the page in "initialized" rather than moving on.
            Assert.Equal("initialized", page.control.CurrentState);

            string target = Path.Combine(Path.GetTempPath(), "electron" + Guid.NewGuid().ToString("N"));
            // A file at the target path makes the setup's folder creation throw, so it exits with
            // its error code and the installer has to reach ErrorState.
            File.WriteAllText(target, "a file where the folder should be");
            page = NewPage(m_Server.Url + "files/electron-setup.exe", out installer);
            Start(page, target);
            WaitFor(() => installer.InstallerState == eInstallerState.ErrorState);
            Assert.NotEqual(eInstallerFinishTypes.InstalledSuccesfully, installer.FinishType);
        }
    }
}
