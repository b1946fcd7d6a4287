/*
 * Unpacks zip archives into a folder and copies streams. Unpack failures are logged to the shared
 * installer log and returned as false instead of thrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils
{
    public static class FilesHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Unpacks a zip archive (an app's .opk) into the folder; false when it cannot.
        /// </summary>
        public static bool UnpackZip(string zipPath, string targetDir)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // Each entry's path is joined to the target folder and made absolute, and
                        // its parent folder is created before anything is written.
                        string target = Path.GetFullPath(Path.Combine(targetDir, entry.FullName));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // An entry with an empty Name is a folder entry, so it gets only its
                        // directory; files overwrite any existing copy.
                        if (entry.Name.Length > 0)
                            entry.ExtractToFile(target, true);
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                s_Logger.LogErrorEx("Unable to unpack " + zipPath, ex);
                return false;
            }
        }

        public static void CopyStream(Stream input, Stream output)
        {
            input.CopyTo(output);
        }
    }
}
