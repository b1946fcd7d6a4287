/*
 * Gives the UTC last write time of directory combined with file, tried first as a file and then as
 * a folder. A missing path or any exception yields DateTime.MinValue, the value every last-play
 * discoverer here returns for no result.
 */
using System;
using System.IO;

namespace GarleTro.WareDetection
{
    public sealed class FullPathLastPlayDiscoverer : ILastPlayHintDiscoverer
    {
        public DateTime GetLastPlayTime(string directory, string file)
        {
            try
            {
                var fileName = Path.Combine(directory, file);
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
