/*
 * Tests the vendor API client and the installer's analytics against the shared VendorServer
 * fixture, then settings persistence and machine-ID syncing. The API tests drop files into the
 * fixture's Files folder, call the client, and check both the returned values and the requests the
 * server recorded. The failure test points every address at a port with no listener. The settings
 * tests use fresh temp folders and HKLM, so they need write access there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using GarleTro.Installers;
using GarleTro.OWCommandLine;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.Settings;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarleTro.Tests
{
    /// <summary>
    /// xUnit builds one VendorServer for all tests in this class and disposes it after them, so
    /// served files and recorded requests pile up across these tests.
    /// </summary>
    public class VendorApiTests : IClassFixture<VendorServer>
    {
        private readonly VendorServer m_Server;

        public VendorApiTests(VendorServer server)
        {
            m_Server = server;
        }

        /// <summary>
        /// The constant addresses are passed as they are. The tests still expect these requests on
        /// the fixture's server, whose constructor has set the installer's URL settings to its own
        /// address.
        /// </summary>
        private static IxneviaAPI NewApi()
        {
            return new IxneviaAPI(IxneviaInstallerUrls.Api, IxneviaInstallerUrls.Analytics, IxneviaInstallerUrls.AnalyticsNew, IxneviaInstallerUrls.Tracking);
        }

        /// <summary>
        /// Lowercase hex of the digest, two characters per byte. Byte 0x0A becomes "0a", so an MD5
        /// gives 32 characters and a SHA1 gives 40.
        /// </summary>
        private static string Hash(HashAlgorithm algorithm, byte[] data)
        {
            return string.Concat(algorithm.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void InstallInfoIsReadFromTheServer()
        {
            // The asserts expect files under Files to be served below "files/" on the server's
            // URL, and each app in apps to be keyed by its file name without ".opk".
            byte[] package = { 1, 2, 3, 4, 5 };
            File.WriteAllBytes(Path.Combine(m_Server.Files, "IxneviaSetup.7z"), package);
            File.WriteAllText(Path.Combine(m_Server.Files, "version.txt"), "3.2.1.0");
            Directory.CreateDirectory(Path.Combine(m_Server.Files, "apps"));
            File.WriteAllText(Path.Combine(m_Server.Files, "apps", "appuid1.opk"), "app");

            InstallInfoResult info = NewApi().GetInstallInfo(12, "Beta", null, null, null, "de", "[]", "{}");

            Assert.Equal(eAPIResult.Success, info.Result);
            Assert.Equal("3.2.1.0", info.UpdateVersionInfo64Bit.Version);
            Assert.Equal(Hash(MD5.Create(), package), info.UpdateVersionInfo64Bit.FullSetup.Md5);
            Assert.Equal(Hash(SHA1.Create(), package), info.UpdateVersionInfo64Bit.FullSetup.SHA1);
            Assert.Equal(m_Server.Url + "files/IxneviaSetup.7z", info.UpdateVersionInfo64Bit.FullSetup.Url);
            Assert.Equal(m_Server.Url + "files/apps/appuid1.opk", info.BundledApps["appuid1"].URL);
            // WaitForRecord returns the whole log once any installinfo request is in it. The
            // channel is then read from the log's final entry.
            Assert.Equal("Beta", (string)m_Server.WaitForRecord(r => (string)r["path"] == "/installer/installinfo").Last()["body"]["channel"]);
        }

        [Fact]
        public void AnalyticsReachTheServer()
        {
            // Keeping the settings folder inside Files lets the fixture's Dispose delete it.
            string folder = Path.Combine(m_Server.Files, "settings");
            var settings = new SettingsCommon(folder);
            var helper = new GoogleAnalyticsHelper(settings, "UA-1", "1234567890", false, false) { IxneviaAPI = NewApi(), PartnerID = 12 };
            var analytics = new IxneviaInstallerAnalytics(helper);

            // One call is expected to produce four requests: two counters, a stats record with
            // tracking type 3000, and a Google Analytics hit. Each request is waited for on its
            // own, not in a fixed order.
            analytics.InstalledSuccessfully();

            m_Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "Manual_Funnel2_Installed_Successfully");
            m_Server.WaitForRecord(r => (string)r["path"] == "/counter" && (string)r["body"]["counterName"] == "Manual_Installed_Successfully");
            m_Server.WaitForRecord(r => (string)r["path"] == "/stats" && (int)r["body"]["trackingType"] == 3000);
            List<JObject> record = m_Server.WaitForRecord(r => (string)r["path"] == "/__utm.gif");
            // WaitForRecord returns every recorded request, so the GA hit has to be picked out of
            // the list again.
            JObject ga = record.First(r => (string)r["path"] == "/__utm.gif");
            Assert.Equal("UA-1", (string)ga["query"]["utmac"]);
            // utmac carries the account given to the helper. utme is the event in the legacy GA
            // form 5(category*action*label), here with an empty label.
            Assert.Equal("5(Funnel2*Installed Successfully*)", (string)ga["query"]["utme"]);
        }
    }

    /// <summary>
    /// The installer's own default addresses (IxneviaInstaller's constants), which the settings
    /// replace for a run here.
    /// </summary>
    internal static class IxneviaInstallerUrls
    {
        public const string Api = "https://api.vendor.example/";
        public const string Analytics = "https://analytics.vendor.example/";
        public const string AnalyticsNew = "http://analyticsnew.vendor.example/";
        public const string Tracking = "https://tracking.vendor.example/";
    }

    public class ApiFailureTests
    {
        [Fact]
        public void ServerDownGivesTheFailureResult()
        {
            // FreePort hands back a port that was just released, so connecting to it fails.
            string down = "http://127.0.0.1:" + VendorServer.FreePort() + "/";
            // The tracking setting also points at the dead address. The finally block empties it
            // so later tests don't inherit it.
            Properties.Settings.Default.TrackingUrl = down;
            try
            {
                IxneviaAPI api = new IxneviaAPI(down, down, down, down);

                // With no server, GetInstallInfo and CheckGameList report failure through their
                // results (Error and an empty gzip URL) instead of throwing.
                Assert.Equal(eAPIResult.Error, api.GetInstallInfo(12, "Beta", null, null, down, "en", null, null).Result);
                Assert.Equal(string.Empty, api.CheckGameList(null, "0.0.0", 12, 1, down).GameListGzipURL);
                // The last flag decides the outcome: with false the WebException escapes, and with
                // true the call must return quietly, because any exception would fail the test.
                Assert.Throws<System.Net.WebException>(() => IxneviaAPI.Tracking.InsertStats(api, null, null, 0, null,
                    IxneVia.Client.CommonUtils.IxneviaAPI.Enums.eIxneviaTracking.IxneviaInstalledSuccessfully, 0, null, false));
                IxneviaAPI.Tracking.InsertStats(api, null, null, 0, null,
                    IxneVia.Client.CommonUtils.IxneviaAPI.Enums.eIxneviaTracking.IxneviaInstalledSuccessfully, 0, null, true);
            }
            finally
            {
                Properties.Settings.Default.TrackingUrl = string.Empty;
            }
        }
    }

    public class SettingsTests
    {
        private const string k_Key = @"Software\Ixnevia\";

        /// <summary>
        /// Each call makes a new folder under the temp path, and returns that folder so it can be
        /// opened again.
        /// </summary>
        private static SettingsCommon NewSettings(out string folder)
        {
            folder = Path.Combine(Path.GetTempPath(), "st" + Guid.NewGuid().ToString("N"));
            var settings = new SettingsCommon(folder);
            settings.LoadPagesSync();
            return settings;
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgain()
        {
            string folder;
            SettingsCommon settings = NewSettings(out folder);
            settings.Basic.AnalyticsParameters.Value = "TeamSpeakClient";
            settings.Basic.GA_Visit_count.Value = 3;
            settings.Basic.SaveAsync();
            settings.Basic.MachineUID.Value = "muid-1";
            settings.Basic.SaveAsync();
            settings.LoadPagesSync();

            // A second SettingsCommon on the same folder sees only what reached disk. The casts
            // and Value both read the stored values.
            var again = new SettingsCommon(folder);
            again.LoadPagesSync();
            Assert.Equal("TeamSpeakClient", (string)again.Basic.AnalyticsParameters);
            Assert.Equal(3, (int)again.Basic.GA_Visit_count);
            Assert.Equal("muid-1", again.Basic.MachineUID.Value);

            // A broken page falls back to the copy the last save kept in bak.
            File.WriteAllText(Path.Combine(folder, "SettingsPageBasic.xml"), "<Settings");
            // "<Settings" can't be parsed. The backup holds the file as the first save wrote it,
            // so AnalyticsParameters survives, while MachineUID, added only before the second
            // save, comes back empty.
            var fallback = new SettingsCommon(folder);
            fallback.LoadPagesSync();
            Assert.Equal("TeamSpeakClient", fallback.Basic.AnalyticsParameters.Value);
            Assert.Equal(string.Empty, fallback.Basic.MachineUID.Value);
        }

        [Fact]
        public void MachineIdIsReconciledWithTheRegistry()
        {
            // Both keys are removed so no machine ID is left from an earlier run. The false
            // argument means a missing key throws nothing.
            Registry.LocalMachine.DeleteSubKeyTree(k_Key, false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\IxneviaElectron\", false);
            try
            {
                string folder;
                var options = new Options();

                // Neither has one: the app store's GUID from the tag is taken and written to both.
                options.TaggedData.GUID = "guid-from-tag";
                SettingsCommon neither = NewSettings(out folder);
                MUIDSyncer.SyncMUID(neither, options);
                Assert.Equal("guid-from-tag", neither.Basic.MachineUID.Value);
                Assert.Equal("guid-from-tag", Registry.LocalMachine.OpenSubKey(k_Key).GetValue("MUID"));

                // The registry's wins over the settings'.
                SettingsCommon settingsOnly = NewSettings(out folder);
                settingsOnly.Basic.MachineUID.Value = "from-settings";
                // The registry still holds "guid-from-tag" from the step before, so it replaces
                // the settings' "from-settings".
                MUIDSyncer.SyncMUID(settingsOnly, options);
                Assert.Equal("guid-from-tag", settingsOnly.Basic.MachineUID.Value);

                // Only the settings have one: it is written to the registry.
                Registry.LocalMachine.DeleteSubKeyTree(k_Key, false);
                // With the key gone, the settings' current value is written back. The test checks
                // this first with the tag GUID adopted above, then with a value set only in the
                // settings.
                MUIDSyncer.SyncMUID(settingsOnly, options);
                Assert.Equal("guid-from-tag", Registry.LocalMachine.OpenSubKey(k_Key).GetValue("MUID"));
                settingsOnly.Basic.MachineUID.Value = "only-settings";
                Registry.LocalMachine.DeleteSubKeyTree(k_Key, false);
                MUIDSyncer.SyncMUID(settingsOnly, options);
                Assert.Equal("only-settings", Registry.LocalMachine.OpenSubKey(k_Key).GetValue("MUID"));
                settingsOnly.LoadPagesSync();
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(k_Key, false);
            }
        }
    }
}
