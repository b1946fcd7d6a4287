/*
 * Carries the settings gathered for a first run as plain public fields with no logic: partner,
 * language, ad and consent choices, apps to install, skin, URL parameters, experiments and related
 * tokens.
 */
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.CommonUtils.FirstRun
{
    public class FirstRunData
    {
        public string Ftue;
        public string GaId;
        public int PartnerId;
        public string Language;
        public bool NoAds;
        public List<BundledApp> AppsToInstall = new List<BundledApp>();
        public string SkinId = string.Empty;
        public URLParams UrlParams = new URLParams();
        public string ExtraInfo = string.Empty;
        public int UserConsentTime;
        public string CmpString;
        public bool OnBoardingHighlightedApp;
        public string CampaignToken;
        public List<string> CRIApps;
        public string AppChannel;
        public SerializableDictionary<string, string> Experiments;

        /// <summary>
        /// OnBoardingHighlightedApp starts true instead of false. AppsToInstall, UrlParams, SkinId
        /// and ExtraInfo start non-null, while CRIApps, Experiments and the other strings start
        /// null.
        /// </summary>
        public FirstRunData()
        {
            OnBoardingHighlightedApp = true;
            UserConsentTime = 0;
        }
    }
}
