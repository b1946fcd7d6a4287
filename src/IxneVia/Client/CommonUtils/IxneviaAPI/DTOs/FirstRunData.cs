/*
 * Carries first-run settings as public fields with no logic of its own.
 */
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    public class FirstRunData
    {
        public string Ftue;
        public string GaId;
        public int PartnerId;
        public string Language;
        public bool NoAds;
        /// <summary>
        /// Starts as an empty list, so callers can enumerate or add apps without a null check.
        /// </summary>
        public List<BundledApp> AppsToInstall = new List<BundledApp> ();
        public string SkinId = string.Empty;
    }
}
