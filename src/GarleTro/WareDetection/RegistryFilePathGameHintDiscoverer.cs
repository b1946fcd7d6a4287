/*
 * Detects a game when a registry string value names an existing folder that contains HintKey as a
 * file or folder, then sets InstallPath to that full path; any exception means not detected.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace GarleTro.WareDetection
{
    public sealed class RegistryFilePathGameHintDiscoverer : IGameHintDiscoverer
    {
        public bool Discover(Game game, GameDetectionHint hint)
        {
            try
            {
                // HintPath holds the key and the value name, split at the last backslash:
                // "HKEY_CURRENT_USER\Software\X\Dir" reads value Dir of key
                // HKEY_CURRENT_USER\Software\X. With no backslash, Substring throws and the catch
                // returns false.
                int lastBackSlash = hint.HintPath.LastIndexOf('\\');
                string[] splittedPath = { hint.HintPath.Substring(0, lastBackSlash), hint.HintPath.Substring(lastBackSlash + 1) };

                var dirFromRegistry = Registry.GetValue(splittedPath[0], splittedPath[1], null) as string;
                if (dirFromRegistry == null || !Directory.Exists(dirFromRegistry))
                {
                    return false;
                }

                var fullPath = Path.Combine(dirFromRegistry, hint.HintKey);
                if (!(File.Exists(fullPath) || Directory.Exists(fullPath)))
                {
                    return false;
                }

                game.InstallPath = fullPath;

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
