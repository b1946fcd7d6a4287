/*
 * Detects Steam games by app id and lists Steam library folders. The library list is built once
 * from the registry install path plus folders named in steamapps\libraryfolders.vdf. It is cached
 * in a static field under a lock and shared with SteamGameLastPlayDiscoverer. Discover finds the
 * app's manifest in the first library that has it, reads its state flags and install folder with a
 * tab-split parser, and, for an accepted state, sets DateModified from the game folder.
 * SanitizePath lowercases every path in the list.
 */
using Microsoft.Win32;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarleTro.WareDetection
{
    public sealed class SteamGameHintDiscoverer : IGameHintDiscoverer
    {
        /// <summary>
        /// Each read returns the cached list, building it on first use.
        /// </summary>
        public static List<string> SteamLibraries
        {
            get
            {
                return GetAllSteamLibraries();
            }
        }

        const string k64SteamRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Valve\Steam";
        const string k32SteamRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Valve\Steam";
        const string kSteamUserRegKey = @"HKEY_CURRENT_USER\SOFTWARE\Valve\Steam";

        const string kGameInstallStateFlagKey = "stateflags";
        static readonly IList<string> kGameInstalledStateValues = new List<string> { "4", "6"  }.AsReadOnly();

        /// <summary>
        /// Passed as the default to Registry.GetValue, which returns it when the key exists but the
        /// value does not. A missing key gives null, and the next key is tried.
        /// </summary>
        const string kDefaultSteamInstallDir = @"c:\program files (x86)\steam";

        /// <summary>
        /// Cache of library folders, published only after it is fully built. The only call passes
        /// no force, so after the first build the list is reused, even when empty.
        /// </summary>
        static List<string> _steamGamesFolders;

        static Object _sync = new object();
        public bool Discover(Game game, GameDetectionHint hint)
        {
            int steamGameId;
            // HintKey must parse as an int app id; for example "570" looks for
            // steamapps\appmanifest_570.acf in each library.
            if (!int.TryParse(hint.HintKey, out steamGameId))
            {
                return false;
            }

            var steamGameManifestPath = GetSteamGameManifestPath(steamGameId);
            if (steamGameManifestPath == null)
            {
                return false;
            }

            var stateFlagsValue = GetSteamGameManifestProperty(steamGameManifestPath, kGameInstallStateFlagKey);
            // State values are compared as sanitized strings, so only a manifest whose stateflags
            // reads exactly 4 or 6 counts as installed.
            var isGameExists = kGameInstalledStateValues.Contains(stateFlagsValue);
            if (isGameExists)
            {
                var gameFolderName = GetSteamGameManifestProperty(steamGameManifestPath, "installdir");
                // Every library with the folder overwrites DateModified, so the last one in list
                // order wins. InstallPath is not set, and the return value does not depend on
                // finding the folder.
                foreach(var steamLibrary in SteamLibraries)
                {
                    var tempPath = new DirectoryInfo(Path.Combine(steamLibrary, "steamapps/common/" + gameFolderName));
                    if(tempPath.Exists)
                    {
                        game.DateModified = DateHelper.ConvertToUnixTimestamp(tempPath.LastWriteTimeUtc);
                    }
                }                
            }
            return isGameExists;
        }


        /// <summary>
        /// Keys are tried in this order: 64-bit machine, current user, 32-bit machine. Surrounding
        /// quotes are trimmed from the value found.
        /// </summary>
        private static string GetSteamInstallPath()
        {
            // try 64 bit
            string steamInstallDir = Registry.GetValue(k64SteamRegKey, "InstallPath", kDefaultSteamInstallDir) as string;
            if (steamInstallDir != null)
            {
                return steamInstallDir.Trim('"');
            }

            // try user data
            steamInstallDir = Registry.GetValue(kSteamUserRegKey, "SteamPath", kDefaultSteamInstallDir) as string;
            if (steamInstallDir != null)
            {
                return steamInstallDir.Trim('"');
            }

            // try 32 bit
            steamInstallDir = Registry.GetValue(k32SteamRegKey, "InstallPath", kDefaultSteamInstallDir) as string;
            if (steamInstallDir != null)
            {
                return steamInstallDir.Trim('"');
            }

            // NOTE: failed toGet steam install folder
            return null;
        }

        static string GetSteamGameManifestPath(int steamGameId)
        {
            foreach (string gamesFolder in SteamLibraries)
            {
                string gameManifestPath = Path.Combine(gamesFolder, string.Format(@"steamapps\appmanifest_{0}.acf", steamGameId));
                if (File.Exists(gameManifestPath))
                {
                    return gameManifestPath;
                }
            }

            return null;
        }

        /// <summary>
        /// Splits each line on double tabs and returns the lowercased token after the first token
        /// equal to propertyName. For a line with "installdir", two tabs and "MyGame", the tokens
        /// sanitize to installdir and mygame, so mygame is returned. propertyName must already be
        /// lowercase; with no match, null is returned.
        /// </summary>
        static string GetSteamGameManifestProperty(string manifestPath, string propertyName)
        {
            var lines = File.ReadAllLines(manifestPath);
            foreach (string line in lines)
            {
                var splitPath = new List<string>(line.Split(new string[] { "\t\t" }, StringSplitOptions.RemoveEmptyEntries));
                if (splitPath.Count < 2)
                {
                    continue;
                }

                var sanitizedPath = new List<string>();
                foreach (string path in splitPath)
                {
                    sanitizedPath.Add(SanitizePath(path));
                }

                int index = sanitizedPath.IndexOf(propertyName);
                // Skips lines where the name is absent or is the last token, so index + 1 stays in
                // range.
                if (index == -1 || sanitizedPath.Count < index + 2)
                {
                    continue;
                }

                return sanitizedPath[index + 1];
            }

            return null;
        }

        /// <summary>
        /// Lowercases the text and strips double quotes, closing braces, newlines and tabs, then
        /// turns doubled backslashes into one, so "C:\\Games" becomes c:\games.
        /// </summary>
        static string SanitizePath(string path)
        {
            return path.ToLower().Replace(@"""", "").Replace(@"}", "").Replace("\n", "").Replace("\t", "").Replace(@"\\", @"\");
        }

        static List<string> GetAllSteamLibraries(bool force = false)
        {
            if (_steamGamesFolders != null && !force)
            {
                return _steamGamesFolders;
            }

            lock (_sync)
            {
                if (_steamGamesFolders != null && !force)
                {
                    return _steamGamesFolders;
                }

                // Built aside and published whole, so the unlocked check never sees it half filled.
                var steamGamesFolders = new List<string>();

                try
                {
                    var installPath = GetSteamInstallPath();
                    if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
                    {
                        // With no usable install path, the empty list is cached, so later calls do
                        // not look again.
                        return _steamGamesFolders = steamGamesFolders;
                    }

                    steamGamesFolders.Add(SanitizePath(installPath));

                    var vdfPath = Path.Combine(installPath, $"steamapps{Path.DirectorySeparatorChar}libraryfolders.vdf");
                    if (!File.Exists(vdfPath))
                    {
                        return _steamGamesFolders = steamGamesFolders;
                    }

                    var lines = File.ReadAllLines(vdfPath);
                    foreach (var line in lines)
                    {
                        // Every double-tab token is tried as a path. Tokens that are not existing
                        // folders are dropped, and sanitized duplicates, including the install
                        // path, are skipped.
                        var tempSplit = line.Split(new string[] { "\t\t" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var libPath in tempSplit)
                        {
                            var tempPath = SanitizePath(libPath);
                            if (!Directory.Exists(tempPath))
                            {
                                continue;

                            }
                            if (steamGamesFolders.Contains(tempPath))
                            {
                                continue;
                            }
                            steamGamesFolders.Add(tempPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error while trying to get steam libraries: " + e.Message);
                    // On any error the partial list is discarded and an empty one is cached.
                    steamGamesFolders = new List<string>();
                }

                return _steamGamesFolders = steamGamesFolders;
            }
        }
    }
}
