/*
 * Gives the UTC last write time of key under a named special folder, checked as a file and then as
 * a folder, or DateTime.MinValue.
 */
using System;
using System.IO;

namespace GarleTro.WareDetection
{
    public class SystemPathLastPlayDiscoverer : ILastPlayHintDiscoverer
    {
        public DateTime GetLastPlayTime(string systemPath, string key)
        {
            try
            {
                // systemPath is parsed as an Environment.SpecialFolder name, ignoring case, for
                // example "localapplicationdata"; an unknown name throws and yields MinValue.
                var path = Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), systemPath, true));
                var fileName = Path.Combine(path, key);
                var fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    return fileInfo.LastWriteTimeUtc;
                }

                var dirInfo = new DirectoryInfo(fileName);
                if (dirInfo.Exists)
                {
                    return dirInfo.LastWriteTimeUtc;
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
