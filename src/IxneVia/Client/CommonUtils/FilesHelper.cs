using System;
using System.IO;
using Ionic.Zip;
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
                using (ZipFile zip = ZipFile.Read(zipPath))
                    zip.ExtractAll(targetDir, ExtractExistingFileAction.OverwriteSilently);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is ZipException || ex is UnauthorizedAccessException)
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
