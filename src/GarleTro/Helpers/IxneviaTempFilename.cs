/*
 * Builds paths in an Ixnevia folder under the user's local application data, creates its temp
 * subfolder on first use, and picks unused GUID-named paths there. Both folder paths are cached in
 * static fields after the first access.
 */
using System;
using System.IO;
using IxneVia.Client.CommonUtils;

namespace GarleTro.Helpers
{
    public class IxneviaTempFilename
    {
        private static readonly int kMaxFilenameGenTries = 10;
        private static string _owLocalAppData;
        public static string IxneviaLocalAppData => _owLocalAppData ?? (_owLocalAppData = Path.Combine(CurrentUserUtils.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                                       "Ixnevia"));

        private static string _owLocalAppDataTempFolder;
        /// <summary>
        /// Until the cache is filled, every read goes through the create method, which also makes
        /// sure the directory exists.
        /// </summary>
        public static string IxneviaLocalAppDataTempFolder => _owLocalAppDataTempFolder ?? CreateIxneviaLocalAppDataTempFolder();
        private static string CreateIxneviaLocalAppDataTempFolder()
        {
            // make sure folder %localAppData%\Ixnevia\temp exists
            _owLocalAppDataTempFolder = Path.Combine(IxneviaLocalAppData, "temp");
            if (!Directory.Exists(_owLocalAppDataTempFolder))
            {
                Directory.CreateDirectory(_owLocalAppDataTempFolder);
            }

            return _owLocalAppDataTempFolder;
        }

        public static bool GenerateIxneviaTempFilename(out string filename)
        {
            filename = null;

            var tempFolder =IxneviaLocalAppDataTempFolder;

            int i = 0;
            // The loop stops at the first name not on disk, or after 11 attempts, when i reaches
            // 11 and exceeds kMaxFilenameGenTries.
            do
            {
                filename = Path.Combine(tempFolder, Guid.NewGuid().ToString());
                i++;
            } while (File.Exists(filename) && i <= kMaxFilenameGenTries);

            // On false, filename still holds the last path tried; only a name is chosen here, and
            // no file is created.
            if (File.Exists(filename))
                return false;

            return true;
        }
    }
}
