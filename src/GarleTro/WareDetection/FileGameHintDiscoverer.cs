/*
 * Decides whether a game is present from a folder path in the hint, and records a modified time on
 * the game. Path segments starting with a percent sign are resolved through PathUtils. With the
 * include-subfolders option the newest direct subfolder supplies the time; otherwise the folder
 * itself does.
 */
using System;
using System.IO;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.Collections.Generic;
using System.Linq;
using GarleTro.Enums;

namespace GarleTro.WareDetection
{
    public sealed class FileGameHintDiscoverer : IGameHintDiscoverer
    {
        public bool Discover(Game game, GameDetectionHint hint)
        {
            string path = hint.HintPath;

            string[] values = null;
            // Only paths with a percent sign are rebuilt; e.g. %AppData%/Game/Saves splits into
            // three segments, the first is replaced by what PathUtils.GetEnvironmentFolderPath
            // returns, and all are joined with the platform separator.
            if (hint.HintPath.Contains("%"))
            {
                values = hint.HintPath.Replace("/", "\\").Split('\\');
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i].StartsWith("%"))
                    {
                        values[i] = PathUtils.GetEnvironmentFolderPath(values[i]);
                    }
                }
                path = string.Join(Path.DirectorySeparatorChar.ToString(), values);
            }

            if (EnumExtensions.HasFlag(hint.HintOptions, GameDetectionHintOption.IncludeSubFolders))
            {
                    DirectoryInfo folder = new DirectoryInfo(path);
                    if (folder.Exists)
                    {
                        List<DirectoryInfo> subFolders = new List<DirectoryInfo>(folder.GetDirectories("*", SearchOption.TopDirectoryOnly));

                        if (subFolders.TrueForAll(dir => Directory.Exists(dir.FullName)))
                        {
                            // Picks the first subfolder whose time is not older than any other;
                            // times 10, 30, 30 pick the first 30. With no subfolders this is null,
                            // the time is left unchanged, and the game still counts as found.
                            DirectoryInfo latestDir = subFolders.Find(dir => subFolders.TrueForAll(curDir => dir.LastWriteTimeUtc >= curDir.LastWriteTimeUtc));
                            if (latestDir != null)
                            {
                                game.DateModified = DateHelper.ConvertToUnixTimestamp(latestDir.LastWriteTimeUtc);
                            }

                            return true;
                        }
                    }
            }

            // Reached when the option is off or the subfolder branch did not return; the folder's
            // own write time is used.
            var info = new DirectoryInfo(path);
            if (info.Exists)
            {
                game.DateModified = DateHelper.ConvertToUnixTimestamp(info.LastWriteTimeUtc);
                return true;
            }             

            return false;
        }
    }
}
