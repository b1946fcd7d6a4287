/*
 * Builds a made-up set of game installs in a temp folder, the registry and ProgramData, then
 * checks the detectors against it. GameDetectionMachine is an xUnit class fixture, so its
 * constructor runs once before the tests and Dispose once after. It clears the discoverers' static
 * caches and redirects APPDATA, XDG_CONFIG_HOME and XDG_DATA_HOME under its root. It then writes
 * each game's traces with fixed UTC times that the tests compare as Unix seconds. Its registry
 * writes go under HKLM, which needs administrator rights.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GarleTro.WareDetection;
using IxneVia.Client.CommonUtils.Utils;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarleTro.Tests
{
    /// <summary>
    /// A machine made up once for the whole class (the discoverers cache Steam's libraries and
    /// Epic's manifests for the process): registry values, a Steam install with a second library,
    /// Epic manifests (one of them broken), Riot's installs file, a file hint and a Ubisoft log.
    /// </summary>
    public class GameDetectionMachine : IDisposable
    {
        /// <summary>
        /// Fixed UTC times set on files and folders; each is expected back as that game's
        /// dateModified in Unix seconds.
        /// </summary>
        public static readonly DateTime WowConfigTime = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        public static readonly DateTime FortniteSavedTime = new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Utc);
        public static readonly DateTime MinecraftLogTime = new DateTime(2024, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        public static readonly DateTime RiotConfigTime = new DateTime(2024, 4, 5, 6, 7, 8, DateTimeKind.Utc);
        /// <summary>
        /// Written into Steam's localconfig.vdf as LastPlayed and expected back unchanged, as Unix
        /// seconds.
        /// </summary>
        public const long SteamLastPlayed = 1700000000;

        private const string k_Wow = @"SOFTWARE\WOW6432Node\Blizzard Entertainment\World of Warcraft";
        private const string k_Steam = @"SOFTWARE\Wow6432Node\Valve\Steam";
        private const string k_Ubisoft = @"SOFTWARE\WOW6432Node\Ubisoft\Launcher";

        /// <summary>
        /// A fresh folder per fixture, so leftovers from another run cannot be read.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "gd" + Guid.NewGuid().ToString("N"));
        private readonly string m_Epic = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Epic");
        private readonly string m_Riot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Riot Games");

        public GameDetectionMachine()
        {
            // The discoverers cache what they found for the process; other tests may have run
            // detection on this process before the machine was made up.
            typeof(SteamGameHintDiscoverer).GetField("_steamGamesFolders", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Setting the static field to null clears Epic's cached manifest paths, as the line
            // above does for Steam's libraries; if a field is renamed, GetField returns null and
            // SetValue throws NullReferenceException, failing the fixture.
            typeof(EpicGameHintDiscoverer).GetField("manifestPaths", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Set on the process only and before anything is written, so later lookups through
            // these variables land under Root.
            Environment.SetEnvironmentVariable("APPDATA", Dir("appdata"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir("config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir("data"));

            // Registry hint: World of Warcraft, its last play from a file in the install folder.
            Registry.LocalMachine.CreateSubKey(k_Wow).SetValue("InstallPath", Dir("wow"));
            // Only the file's write time is set; the test expects exactly it for World of
            // Warcraft.
            File.SetLastWriteTimeUtc(WriteFile("wow/WTF/Config.wtf", "SET x 1"), WowConfigTime);

            // Steam, with the game in a second library listed in libraryfolders.vdf.
            Registry.LocalMachine.CreateSubKey(k_Steam).SetValue("InstallPath", Dir("steam"));
            // libraryfolders.vdf lists library2 under key "1", and the game's manifest lives only
            // there, so Counter-Strike 2 is found only by following the library list.
            WriteFile("steam/steamapps/libraryfolders.vdf", "\"libraryfolders\"\n{\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + Dir("library2") + "\"\n\t}\n}\n");
            // appid 730 and installdir cs2 tie the manifest to the folder created next and to the
            // userdata folder below.
            WriteFile("library2/steamapps/appmanifest_730.acf", "\"AppState\"\n{\n\t\"appid\"\t\t\"730\"\n\t\"installdir\"\t\t\"cs2\"\n\t\"StateFlags\"\t\t\"4\"\n}\n");
            Dir("library2/steamapps/common/cs2");
            // User 4711's folder for app 730; the tests ask SteamGameLastPlayDiscoverer for this
            // user.
            Dir("steam/userdata/4711/730");
            // LastPlayed sits under Software, Valve, Steam, apps, 730, nested as Steam writes it.
            WriteFile("steam/userdata/4711/config/localconfig.vdf",
                "\"UserLocalConfigStore\"\n{\n\t\"Software\"\n\t{\n\t\t\"Valve\"\n\t\t{\n\t\t\t\"Steam\"\n\t\t\t{\n\t\t\t\t\"apps\"\n\t\t\t\t{\n\t\t\t\t\t\"730\"\n\t\t\t\t\t{\n\t\t\t\t\t\t\"LastPlayed\"\t\t\"" + SteamLastPlayed + "\"\n\t\t\t\t\t}\n\t\t\t\t}\n\t\t\t}\n\t\t}\n\t}\n}\n");

            // Epic: a broken manifest beside Fortnite's.
            string manifests = Path.Combine(m_Epic, "EpicGamesLauncher", "Data", "Manifests");
            Directory.CreateDirectory(manifests);
            // The detector test still expects Fortnite, so a manifest that is not JSON has to be
            // skipped rather than stop the scan.
            File.WriteAllText(Path.Combine(manifests, "0broken.item"), "{ not json");
            // InstallLocation and LaunchExecutable point at the executable written below; the
            // expected time comes from the Saved folder, not the executable.
            File.WriteAllText(Path.Combine(manifests, "fortnite.item"), new JObject
            {
                ["CatalogItemId"] = "4fe75bbc5a674f4f9b356b5c90567da5",
                ["InstallLocation"] = Dir("fortnite"),
                ["LaunchExecutable"] = "FortniteGame/Binaries/Win64/FortniteClient.exe"
            }.ToString());
            WriteFile("fortnite/FortniteGame/Binaries/Win64/FortniteClient.exe", "exe");
            Directory.SetLastWriteTimeUtc(Dir("fortnite/FortniteGame/Saved"), FortniteSavedTime);

            // Riot's installs file, and the game's config in an unknown folder of local app data.
            Directory.CreateDirectory(m_Riot);
            // associated_client is keyed by install folder; the first entry's folder is deleted
            // right after, so only the lol entry leads to an existing LeagueClient.exe.
            File.WriteAllText(Path.Combine(m_Riot, "RiotClientInstalls.json"), new JObject
            {
                ["associated_client"] = new JObject { [Dir("missing")] = "x", [Dir("lol")] = "y" }
            }.ToString());
            Directory.Delete(Dir("missing"));
            WriteFile("lol/LeagueClient.exe", "exe");
            // XDG_DATA_HOME points at data, so this config file is written under that folder; its
            // write time is the one expected for League of Legends.
            File.SetLastWriteTimeUtc(WriteFile("data/Riot Games/League of Legends/Config/game.cfg", "[General]"), RiotConfigTime);

            // File hint with sub folders, and the launcher log in the roaming folder.
            Directory.SetLastWriteTimeUtc(Dir("appdata/.minecraft/versions"), new DateTime(2023, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            // The versions folder under APPDATA gets an older time and this log the newer
            // MinecraftLogTime; the test expects the log's time, the later of the two.
            File.SetLastWriteTimeUtc(WriteFile("config/.minecraft/launcher_log.txt", "log"), MinecraftLogTime);

            // Ubisoft: the install registry value, the game folder and the launcher's log.
            Registry.LocalMachine.CreateSubKey(k_Ubisoft).SetValue("InstallDir", Dir("ubisoft"));
            // The game's folder under the install folder's games directory.
            Dir("ubisoft/games/Tom Clancy's Rainbow Six Siege");
            // Two start lines for product 635, the first with seconds and the second with hours
            // and minutes only; the test expects the second one's time, which is also the later,
            // so a minutes-only timestamp must parse, and the idle line is no game start.
            WriteFile("ubisoft/logs/launcher_log.txt",
                "[2024-05-06 8:09:10] [Thread 4] INFO ApiProcessConnection: Game Rainbow Six Siege started with product id 635\n" +
                "[2024-05-06 21:07] [Thread 4] INFO ApiProcessConnection: Game Rainbow Six Siege started with product id 635\n" +
                "[2024-05-07 10:00:00] [Thread 4] INFO Launcher: idle\n");
        }

        /// <summary>
        /// Creates the folder if needed and returns its full path, so it both makes folders and
        /// names them; calling it on an existing folder changes nothing.
        /// </summary>
        public string Dir(string relative)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Creates the parent folders first and returns the file's path, so callers can set its
        /// times in the same expression.
        /// </summary>
        private string WriteFile(string relative, string text)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // A null value removes the variable from the process environment.
            Environment.SetEnvironmentVariable("APPDATA", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // false makes each delete a no-op when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(k_Wow, false);
            Registry.LocalMachine.DeleteSubKeyTree(k_Steam, false);
            Registry.LocalMachine.DeleteSubKeyTree(k_Ubisoft, false);
            Directory.Delete(m_Epic, true);
            Directory.Delete(m_Riot, true);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// xUnit passes the same machine to every test here, so folders a test adds, such as
    /// files/saves, stay for the others until Dispose removes Root.
    /// </summary>
    public class GameDetectionTests : IClassFixture<GameDetectionMachine>
    {
        private readonly GameDetectionMachine m_Machine;

        public GameDetectionTests(GameDetectionMachine machine)
        {
            m_Machine = machine;
        }

        /// <summary>
        /// Whole seconds since the Unix epoch, with fractions cut off; DateTime subtraction ignores
        /// Kind, so an Unspecified time counts as UTC, e.g. one hour past the epoch gives 3600.
        /// </summary>
        private static long Unix(DateTime time)
        {
            return (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        [Fact]
        public void DetectorFindsTheGamesWithTheirLastPlayTimes()
        {
            // As IxneviaInstaller.GetDetections runs it: the shipped database, then JSON.
            IWareDetector detector = new GameDetector(null);
            // Each detection serializes with a type and a value that is itself a JSON string
            // holding name and dateModified, hence the second parse.
            string json = JsonUtils.Serialize(detector.Detect().Select(ware => ware.Get()).ToList());

            // ToDictionary throws on a repeated name, so this also checks that each game is
            // reported once.
            Dictionary<string, long> found = JArray.Parse(json).ToDictionary(
                detection => (string)JObject.Parse((string)detection["value"])["name"],
                detection => (long)JObject.Parse((string)detection["value"])["dateModified"]);
            Assert.All(JArray.Parse(json), detection => Assert.Equal("game", (string)detection["type"]));

            Assert.Equal(Unix(GameDetectionMachine.WowConfigTime), found["World of Warcraft"]);
            Assert.Equal(GameDetectionMachine.SteamLastPlayed, found["Counter-Strike 2"]);
            Assert.Equal(Unix(GameDetectionMachine.FortniteSavedTime), found["Fortnite"]);
            Assert.Equal(Unix(GameDetectionMachine.RiotConfigTime), found["League of Legends"]);
            Assert.Equal(Unix(GameDetectionMachine.MinecraftLogTime), found["Minecraft"]);
            // Built without a Kind, so Unix reads it as UTC: the expected value is the log's clock
            // time taken as UTC.
            Assert.Equal(Unix(new DateTime(2024, 5, 6, 21, 7, 0)), found["Tom Clancy's Rainbow Six Siege"]);
        }

        [Fact]
        public void SteamLastPlayIsReadForTheGivenUserOnly()
        {
            var discoverer = new SteamGameLastPlayDiscoverer();

            Assert.Equal(GameDetectionMachine.SteamLastPlayed, Unix(discoverer.GetLastPlayTime("4711", "730")));
            // User 1234 has no userdata folder, and a null user has none at all; both give
            // DateTime.MinValue rather than throwing.
            Assert.Equal(DateTime.MinValue, discoverer.GetLastPlayTime("1234", "730"));
            Assert.Equal(DateTime.MinValue, discoverer.GetLastPlayTime(null, "440"));
        }

        [Fact]
        public void FileHintTakesTheNewestSubFolder()
        {
            // Folder a has the older write time but the newer access time, and b the reverse;
            // expecting b's write time shows that only write times count.
            DateTime older = new DateTime(2023, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime newer = new DateTime(2023, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            string folder = m_Machine.Dir("files/saves");
            Directory.SetLastWriteTimeUtc(m_Machine.Dir("files/saves/a"), older);
            Directory.SetLastAccessTimeUtc(m_Machine.Dir("files/saves/a"), newer.AddDays(30));
            Directory.SetLastWriteTimeUtc(m_Machine.Dir("files/saves/b"), newer);
            Directory.SetLastAccessTimeUtc(m_Machine.Dir("files/saves/b"), older);
            var game = new Game();

            // IncludeSubFolders makes the sub folders count toward the hint's time.
            Assert.True(new FileGameHintDiscoverer().Discover(game, new GameDetectionHint { HintPath = folder, HintOptions = GameDetectionHintOption.IncludeSubFolders }));
            Assert.Equal(Unix(newer), game.DateModified);
            // A path that does not exist gives false; no options are set here.
            Assert.False(new FileGameHintDiscoverer().Discover(game, new GameDetectionHint { HintPath = folder + "/none" }));
        }

        [Fact]
        public void MissingOrBadInputDetectsNothing()
        {
            var game = new Game();
            // Each discoverer gets input it cannot resolve and must answer false: a missing key, a
            // path without a backslash, a non-numeric Steam key, and unknown Epic and Riot keys.
            Assert.False(new RegistryGameHintDiscoverer().Discover(game, new GameDetectionHint { HintPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\NoSuchVendor", HintKey = "InstallPath" }));
            Assert.False(new RegistryFilePathGameHintDiscoverer().Discover(game, new GameDetectionHint { HintPath = "NoBackslash", HintKey = "x" }));
            Assert.False(new SteamGameHintDiscoverer().Discover(game, new GameDetectionHint { HintKey = "not-a-number" }));
            Assert.False(new EpicGameHintDiscoverer().Discover(game, new GameDetectionHint { HintKey = "unknown" }));
            Assert.False(new RiotGameHintDiscoverer().Discover(game, new GameDetectionHint { HintKey = "Valorant.exe" }));
            // Last-play lookups with nothing to read return DateTime.MinValue, the value the other
            // tests also treat as not found.
            Assert.Equal(DateTime.MinValue, new UplayPathLastPlayDiscoverer().GetLastPlayTime(@"HKEY_LOCAL_MACHINE\SOFTWARE\NoSuchVendor", "635"));
            Assert.Equal(DateTime.MinValue, new LastPlayDetector().GetLastPlayTime(new LastPlayHint { HintType = LastPlayHintType.FileInInstallDir, HintKey = "x" }, game));
        }
    }
}
