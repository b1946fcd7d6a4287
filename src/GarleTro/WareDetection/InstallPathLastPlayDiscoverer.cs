/*
 * Last-play discoverer that resolves a file relative to an install folder fixed at construction.
 */
using IxneVia.Client.CommonUtils.Logging;
using System;

namespace GarleTro.WareDetection
{
    public class InstallPathLastPlayDiscoverer : ILastPlayHintDiscoverer
    {
        readonly string _installPath;

        /// <summary>
        /// Throws for a null or empty install path. LastPlayDetector catches this, so a game
        /// without InstallPath gets no time from this hint.
        /// </summary>
        public InstallPathLastPlayDiscoverer(string installPath)
        {
            if (string.IsNullOrEmpty(installPath))
            {
                throw new ArgumentNullException(nameof(installPath));
            }

            _installPath = installPath;
        }

        public DateTime GetLastPlayTime(string installPath, string key)
        {
            try
            {
                var discoverer = new FullPathLastPlayDiscoverer();
                // An empty installPath argument (the hint's path) falls back to the stored folder;
                // for example ("", "save.dat") checks InstallPath\save.dat.
                return discoverer.GetLastPlayTime((string.IsNullOrEmpty(installPath)) ? _installPath : installPath, key);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
