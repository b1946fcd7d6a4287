/*
 * Locates the web app's manifest.json under an app subfolder and turns its windows section into a
 * dictionary of window definitions keyed by name. The folder given to the constructor is tried
 * first, then the current directory. Local page and icon paths are made absolute against the
 * manifest's own folder. Any parse failure returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.WebApp.Manifest
{
    public class AppManifest
    {
        #region data
        private static ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// This takes the base folder; for example, C:\Inst yields C:\Inst\app\manifest.json.
        /// </summary>
        private const string kManifestFileFormat = "{0}\\app\\manifest.json";
        /// <summary>
        /// Captured when the object is created, so later changes to the current directory do not
        /// affect the first lookup.
        /// </summary>
        private string _path = Directory.GetCurrentDirectory();
        #endregion

        public AppManifest(string path)
        {
            // A null or empty path keeps the current-directory default and skips the override
            // warning.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            _logger.LogWarning("installer folder overridden: " + path);
            _path = path;
        }

        public Dictionary<string, AppManifestWindow> RetreiveWindows()
        {
            var file = new FileInfo(String.Format(kManifestFileFormat, _path));
            if (!file.Exists)
            {
                _logger.LogWarning("couldn't find app manifest.json under: " + _path);
                // This falls back to the current directory. When no override was given, it repeats
                // the same lookup.
                file = new FileInfo(String.Format(kManifestFileFormat, Directory.GetCurrentDirectory()));
            }

            if (!file.Exists)
            {
                _logger.LogWarning("couldn't find app manifest.json");
                return null;
            }

            return SafeParseWindows(file);
        }


        private Dictionary<string, AppManifestWindow> SafeParseWindows(FileInfo file)
        {
            try
            {
                var allText = File.ReadAllText(file.FullName);
                var json = JObject.Parse(allText);
                // app_version is only logged. A missing key gives null, so ToString throws; the
                // exception is caught here so it does not stop window parsing.
                try {
                    var appVersion = json["app_version"].ToString();
                    _logger.LogInfo("web app_version = " + appVersion);
                }
                catch (Exception){
                    _logger.LogWarning("failed to extract app_version");
                }
                
                var windowsJson = json["windows"].ToString();
                // Unknown keys inside each window entry are ignored rather than failing the parse.
                var windows = JsonConvert.DeserializeObject<Dictionary<string, AppManifestWindow>>(windowsJson, new JsonSerializerSettings()
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
                
                foreach (var keyValPair in windows)
                {
                    var window = keyValPair.Value;

                    if (!window.IndexFile.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) &&
                        !window.IndexFile.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        window.IndexFile = Path.Combine(file.Directory.FullName, window.IndexFile);
                    }

                    // An empty icon stays empty instead of becoming the bare folder path.
                    if (!String.IsNullOrEmpty(window.IconFile))
                    {
                        window.IconFile = Path.Combine(file.Directory.FullName, window.IconFile);
                    }
                }

                return windows;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("couldn't parse window object", e);
                return null;
            }
        }
    }
}
