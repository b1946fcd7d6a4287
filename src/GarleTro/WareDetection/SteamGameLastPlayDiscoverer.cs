/*
 * Reads a game's last-played time from Steam's per-user localconfig.vdf. It searches the userdata
 * folder of each library in SteamGameHintDiscoverer.SteamLibraries and parses the file with
 * NeXt.Vdf.
 */
using NeXt.Vdf;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.IO;

namespace GarleTro.WareDetection
{
    public sealed class SteamGameLastPlayDiscoverer : ILastPlayHintDiscoverer
    {
        /// <summary>
        /// steamId is the hint path and steamGameId the hint key. The first user folder, across all
        /// libraries, that has a subfolder named steamGameId decides the result. A missing
        /// localconfig.vdf there, or a parse failure, returns MinValue without trying other users.
        /// </summary>
        public DateTime GetLastPlayTime(string steamId, string steamGameId)
        {

            foreach (var curSteamLibraryPath in SteamGameHintDiscoverer.SteamLibraries)
            {
                var curPath = Path.Combine(curSteamLibraryPath, "userdata");
                if (Directory.Exists(curPath))
                {
                    foreach (var curDir in Directory.GetDirectories(curPath))
                    {
                        // Each userdata folder is named after a Steam user id. An empty steamId
                        // accepts every user.
                        if (!string.IsNullOrEmpty(steamId) && Path.GetFileName(curDir) != steamId)
                        {
                            continue;
                        }

                        if (!Directory.Exists(Path.Combine(curDir, steamGameId)))
                        {
                            continue;
                        }

                        curPath = Path.Combine(curDir, "config\\localconfig.vdf");
                        if (!File.Exists(curPath))
                        {
                            return DateTime.MinValue;
                        }

                        try
                        {
                            return GetTimeFromVdfFile(curPath, steamGameId);
                        }
                        catch
                        {
                            return DateTime.MinValue;
                        }

                    }
                }
            }


            return DateTime.MinValue;
        }

        private DateTime GetTimeFromVdfFile(string vdfFilePath, string steamGameId)
        {
            var Vdf = VdfDeserializer.FromFile(vdfFilePath).Deserialize();
            var VdfParent = Vdf as VdfTable;
            if (VdfParent == null)
            {
                return DateTime.MinValue;
            }
            try
            {
                // Walks Software, valve, Steam, apps, the game id and LastPlayed. A missing entry,
                // or a value that is not a VdfInteger, ends in the catch and gives MinValue.
                var LastPlayed = VdfParent["Software"]["valve"]["Steam"]["apps"][steamGameId]["LastPlayed"] as VdfInteger;
                return DateHelper.ConvertUnixTimeToUTC(LastPlayed.Content);
            }
            catch
            {
            }

            return DateTime.MinValue;

        }
    }
}
