/*
 * Detects whether a game is installed by scanning the launcher's JSON manifest folder under the
 * common application data folder. Discover deserializes each manifest and keeps only the one whose
 * catalog item id equals the hint key. It passes that manifest to IsGameInstalled, which checks
 * that the launch executable exists and fills in the game's install path and modified time. The
 * file list is cached in a static field, so it is read once per process and shared by all
 * instances.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace GarleTro.WareDetection
{
    public sealed class EpicGameHintDiscoverer : IGameHintDiscoverer
    {
        private readonly string epicManifestsDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                         @"Epic\EpicGamesLauncher\Data\Manifests");

        /// <summary>
        /// Null until the first Discover call that finds the folder; files added afterwards are not
        /// seen.
        /// </summary>
        private static string[] manifestPaths;

        public bool Discover(Game game, GameDetectionHint hint)
        {
            if (!Directory.Exists(epicManifestsDir))
            {
                return false;
            }

            manifestPaths = manifestPaths ?? Directory.GetFiles(epicManifestsDir);

            foreach (string manifestPath in manifestPaths)
            {
                // Checked again because the cached list may name files removed since it was read.
                if (File.Exists(manifestPath))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(manifestPath))
                        {
                            EpicGameManifest epicGameManifest =
                                JsonConvert.DeserializeObject<EpicGameManifest>(reader.ReadToEnd());

                            // Exact, case-sensitive string comparison against the hint key.
                            if (epicGameManifest.CatalogItemID != hint.HintKey)
                            {
                                continue;
                            }

                            if (IsGameInstalled(game, epicGameManifest))
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                        // A manifest that cannot be read is skipped; the others are still tried.
                        continue;
                    }
                }

            }

            return false;

        }

        /// <summary>
        /// Returns false when the manifest lacks a location or executable, since Path.Combine
        /// throws on null and the outer catch turns that into false. Example: location D:\Games\X
        /// and executable bin\x.exe check D:\Games\X\bin\x.exe.
        /// </summary>
        private bool IsGameInstalled(Game game, EpicGameManifest gameManifest)
        {
            try
            {
                string exePath = Path.Combine(gameManifest.InstallLocation, gameManifest.LaunchExecutable);
                if (!File.Exists(exePath))
                    return false;
                // A failure reading the file's time still counts as installed; InstallPath may
                // then be set while DateModified keeps its old value.
                try
                {
                    FileInfo fi = new FileInfo(exePath);
                    game.InstallPath = gameManifest.InstallLocation;
                    game.DateModified = DateHelper.ConvertToUnixTimestamp(fi.LastWriteTimeUtc);
                } catch { }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private class EpicGameManifest
        {
            [JsonProperty("CatalogItemId")]
            public string CatalogItemID { get; set; }

            [JsonProperty("InstallLocation")]
            public string InstallLocation { get; set; }

            [JsonProperty("LaunchExecutable")]
            public string LaunchExecutable { get; set; }
        }
    }
}
