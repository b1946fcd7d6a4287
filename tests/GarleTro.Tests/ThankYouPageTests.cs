/*
 * Checks that ThankYouPageHandler opens the partner URL in the browser that is running, not the
 * registered default browser, and adds the machine id and extension id. The test prepends a temp
 * folder to PATH holding a browser script and a "firefox" process that sleeps, and sets the
 * default-browser ProgId and the MUID value. The finally block undoes every change.
 */
using System;
using System.Diagnostics;
using System.IO;
using GarleTro.ThankYouPage;
using Microsoft.Win32;
using Xunit;

namespace GarleTro.Tests
{
    public class ThankYouPageTests
    {
        private const string k_UserChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        [Fact]
        public void PartnerPageOpensInTheRunningBrowserWithTheMachineId()
        {
            // The browser stand-in on PATH, a running "firefox", and Chrome (not running) as the
            // registered default.
            string folder = Path.Combine(Path.GetTempPath(), "browser" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(VendorServer.RepositoryRoot, "stubs", "Browser", "firefox.exe"), Path.Combine(folder, "firefox.exe"));
            // A copy of /bin/sleep named "firefox" gives a running process by that name.
            File.Copy("/bin/sleep", Path.Combine(folder, "firefox"));
            foreach (string file in new[] { "firefox.exe", "firefox" })
                Process.Start("chmod", "+x \"" + Path.Combine(folder, file) + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Unix PATH entries are separated by ':', and the temp folder is put first so it is
            // searched before the rest.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            Registry.CurrentUser.CreateSubKey(k_UserChoice).SetValue("Progid", "ChromeHTML");
            RegistryKey ixnevia = Registry.LocalMachine.CreateSubKey(@"Software\Ixnevia\");
            // The earlier MUID is saved, so the finally block can restore it, or delete the value
            // if there was none.
            object machineId = ixnevia.GetValue("MUID");
            ixnevia.SetValue("MUID", "muid-42");
            Process running = Process.Start(Path.Combine(folder, "firefox"), "60");
            try
            {
                var handler = new ThankYouPageHandler(new ThankYouPageParams { Url = "http://127.0.0.1:8080/thanks?a=1#top", ExtensionId = "ext9" });

                Assert.True(handler.Run());

                string opened = Path.Combine(folder, "opened.txt");
                // Polls for up to 5 seconds for opened.txt, which holds the URL the browser
                // received.
                for (int i = 0; i < 50 && !File.Exists(opened); i++)
                    System.Threading.Thread.Sleep(100);
                // The ids go after the existing query and before the fragment: "?a=1#top" becomes
                // "?a=1&muid=muid-42&extensionId=ext9#top".
                Assert.Equal("http://127.0.0.1:8080/thanks?a=1&muid=muid-42&extensionId=ext9#top", File.ReadAllText(opened).Trim());
                // With default parameters, Run returns false.
                Assert.False(new ThankYouPageHandler(new ThankYouPageParams()).Run());
            }
            finally
            {
                running.Kill();
                Environment.SetEnvironmentVariable("PATH", path);
                Registry.CurrentUser.DeleteSubKeyTree(k_UserChoice, false);
                if (machineId == null)
                    ixnevia.DeleteValue("MUID", false);
                else
                    ixnevia.SetValue("MUID", machineId);
            }
        }
    }
}
