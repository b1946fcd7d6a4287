/*
 * Finds when a game was last started by scanning a launcher log. The launcher folder comes from a
 * registry lookup through RegistryGameHintDiscoverer, and the log is logs/launcher_log.txt inside
 * it. The time comes from the first matching start line seen, within a line limit.
 */
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils.Text;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace GarleTro.WareDetection
{
    public class UplayPathLastPlayDiscoverer : ILastPlayHintDiscoverer
    {
        /// <summary>
        /// Matches a date, a time, then INFO, ApiProcessConnection and "Game ... started with
        /// product id" on one line; FindTimeInLauncherLog appends a space and the game id.
        /// </summary>
        const string kRegexS = @"(\d{4}-\d{2}-\d{2}) (([0-1]?\d|2[0-3])(?::([0-5]?\d))?(?::([0-5]?\d))).*INFO.*ApiProcessConnection.*Game .* started with product id";
        const int kMaxLinesToRead = 1000;

        public DateTime GetLastPlayTime(string path, string key)
        {
            var game = new Game();
            var disc = new RegistryGameHintDiscoverer();
            // path is the registry key and InstallDir the value name; the throwaway Game only
            // carries back the InstallPath that the discoverer sets.
            disc.Discover(game, new GameDetectionHint { HintPath = path, HintKey = "InstallDir" });
            if (string.IsNullOrEmpty(game.InstallPath))
            {
                return DateTime.MinValue;
            }
            var logFile = System.IO.Path.Combine(game.InstallPath, "logs/launcher_log.txt");
            if (!new FileInfo(logFile).Exists)
            {
                return DateTime.MinValue;
            }
            return FindTimeInLauncherLog(logFile, key);
        }

        static DateTime FindTimeInLauncherLog(string launcherLogPath, string gameID)
        {
            var regex = new Regex($"{kRegexS} ({gameID})");
            // Lines are tested in the order ReverseLineReader yields them, and the first match is
            // returned.
            var rrr = new ReverseLineReader(launcherLogPath);
            var linesReadCount = 0;
            foreach (var curLine in rrr)
            {
                // The counter is raised before the check, so at most 999 lines are tested;
                // reaching the 1000th returns MinValue.
                if (++linesReadCount >= kMaxLinesToRead)
                {
                    return DateTime.MinValue;
                }

                var match = regex.Match(curLine);
                if (match.Success)
                {
                    // Group 1 is the yyyy-MM-dd part and group 2 the time, which the pattern lets
                    // have one-digit fields and no seconds.
                    var date = match.Groups[1].Value;
                    var time = match.Groups[2].Value;
                    // Both formats accept one- or two-digit fields, so 9:05:07 parses with H:m:s;
                    // with DateTimeStyles.None the result is not marked as UTC.
                    return DateTime.ParseExact(date + " " + time, new[] { "yyyy-MM-dd H:m:s", "yyyy-MM-dd H:m" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                }
            }
            return DateTime.MinValue;
        }
    }
  
}
