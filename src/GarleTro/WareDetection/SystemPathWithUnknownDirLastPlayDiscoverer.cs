/*
 * Works like SystemPathLastPlayDiscoverer, but key may contain a * standing for one unknown folder
 * level. The first subfolder under which the rest of the path exists supplies the UTC last write
 * time.
 */
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.IO;

namespace GarleTro.WareDetection
{
    public class SystemPathWithUnknownDirLastPlayDiscoverer : ILastPlayHintDiscoverer
    {
        public DateTime GetLastPlayTime(string systemPath, string key)
        {
            try
            {
                var path = Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), systemPath, true));
                // Splits on '*'. With systemPath ApplicationData and key Game\*\save.dat, the top
                // folder is the ApplicationData path plus Game\ and the rest is \save.dat. Text
                // after a second * is ignored, and with no * the result is MinValue.
                var splittedKey = Path.Combine(path, key).Split('*');
                if (splittedKey == null || splittedKey.Length < 2)
                {
                    return DateTime.MinValue;
                }

                var strTopDir = splittedKey[0];
                var subFile = splittedKey[1];

                var dirInfo = new DirectoryInfo(strTopDir);
                if (!dirInfo.Exists)
                {
                    return DateTime.MinValue;
                }

                var subDirs = dirInfo.GetDirectories();
                foreach (var subDir in subDirs)
                {
                    // The rest is appended by plain concatenation, so key needs a separator right
                    // after the *; subfolders are tried in GetDirectories order.
                    var newPath = subDir.FullName + subFile;
                    var fileInfo = new FileInfo(newPath);
                    if (fileInfo.Exists)
                    {
                        return fileInfo.LastWriteTimeUtc;
                    }

                    dirInfo = new DirectoryInfo(newPath);
                    if (dirInfo.Exists)
                    {
                        return dirInfo.LastWriteTimeUtc;
                    }
                }

                return DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
