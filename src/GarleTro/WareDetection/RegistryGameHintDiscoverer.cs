/*
 * Detects a game from the registry value HintKey under key HintPath, accepting either a folder or
 * a file path, and records InstallPath and DateModified from it. Exceptions from the registry read
 * are not caught here and reach the caller.
 */
using IxneVia.Client.CommonUtils.SharedFramework;
using System.IO;
using Microsoft.Win32;

namespace GarleTro.WareDetection
{
    public sealed class RegistryGameHintDiscoverer : IGameHintDiscoverer
    {
        public bool Discover(Game game, GameDetectionHint hint)
        {
            var pathFromRegistry = Registry.GetValue(hint.HintPath, hint.HintKey, null) as string;
            if (pathFromRegistry == null)
            {
                return false;
            }

            // A folder value is the install path itself and is dated by its own last write time.
            if (Directory.Exists(pathFromRegistry))
            {
                game.InstallPath = pathFromRegistry;
                game.DateModified = DateHelper.ConvertToUnixTimestamp(Directory.GetLastWriteTimeUtc(pathFromRegistry));
                return true;
            }

            // A file value uses its parent folder as InstallPath but keeps the file's own last
            // write time.
            var fileInfo = new FileInfo(pathFromRegistry);
            if (fileInfo.Exists)
            {
                try
                {
                    game.InstallPath = fileInfo.Directory.FullName;
                    game.DateModified = DateHelper.ConvertToUnixTimestamp(fileInfo.LastWriteTimeUtc);
                    return true;
                }
                catch
                {

                }

            }

            return false;
        }
    }
}
