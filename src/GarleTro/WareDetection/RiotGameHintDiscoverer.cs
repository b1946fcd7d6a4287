/*
 * Detects a game from a JSON list of installs under the machine-wide CommonApplicationData folder.
 * Each key of associated_client is taken as an install folder, and the first one that exists and
 * holds the file named by HintKey becomes InstallPath. A missing file, a failed parse, a null
 * associated_client or no match gives false.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarleTro.WareDetection
{
    public sealed class RiotGameHintDiscoverer : IGameHintDiscoverer
    {
        /// <summary>
        /// Only the keys of associated_client are used; its values are ignored.
        /// </summary>
        private class RiotInstalls
        {
            [JsonProperty("associated_client")]
            public Dictionary<string, string> AssociatedClient { get; set; }
        }

        const string kRiotInstallsRelativePath = @"Riot Games\RiotClientInstalls.json";

        public bool Discover(Game game, GameDetectionHint hint)
        {
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), kRiotInstallsRelativePath);
            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            RiotInstalls riotInstalls = null;
            try
            {
                riotInstalls = JsonUtils.Deserialize<RiotInstalls>(System.IO.File.ReadAllText(path));
            }
            catch// deserialization failed
            {
                return false;
            }

            if (riotInstalls.AssociatedClient == null)
            {
                return false;
            }

            // Keys are checked in enumeration order and the first match wins.
            foreach (var gameInstallPath in riotInstalls.AssociatedClient.Keys)
            {
                if (IsGameProcessInDirectory(gameInstallPath, hint.HintKey))
                {
                    game.InstallPath = gameInstallPath;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when path is an existing folder containing a file named processName. A folder
        /// of that name does not count, and errors from the file check give false.
        /// </summary>
        private bool IsGameProcessInDirectory(string path, string processName)
        {
            if (!(new DirectoryInfo(path)).Exists)
            {
                return false;
            }

            try
            {
                if (File.Exists(Path.Combine(path, processName)))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
