using System.Collections.Generic;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    /// <summary>
    /// What the install API answers for this installer: the client version to install, the apps
    /// to bundle, the pages to show and the experiments to run.
    /// </summary>
    public class InstallInfoResult
    {
        public eAPIResult Result { get; set; }
        public dtoPublishVersion UpdateVersionInfo { get; set; }
        public dtoPublishVersion UpdateVersionInfo64Bit { get; set; }
        public Dictionary<string, BundledApp> BundledApps { get; set; }
        public ContentRecommendation ContentRecommendation { get; set; }
        public SerializableDictionary<string, string> Experiments { get; set; }
        public List<MainPageData> MainPageData { get; set; }
        public string MainPageUrl { get; set; }
        public bool AllowWindowsInsider { get; set; }
        public string DefaultSkinId { get; set; }
        public string Ftue { get; set; }
        public string GaId { get; set; }
        public Dictionary<string, double> StateTimes { get; set; }
        public bool VideoEncoderSupport { get; set; }
    }

    public class dtoPublishVersion
    {
        public string Version { get; set; }
        public dtoSetupFile FullSetup { get; set; }
    }

    public class dtoSetupFile
    {
        public string Url { get; set; }
        public string Md5 { get; set; }
        public string SHA1 { get; set; }
    }

    /// <summary>
    /// The app the install API recommends installing with the client.
    /// </summary>
    public class ContentRecommendation
    {
        public string ExtensionId { get; set; }
        public string DownloadUrl { get; set; }
        public bool BuiltIn { get; set; }
    }

    /// <summary>
    /// A page the installer shows from a given progress percentage on.
    /// </summary>
    public class MainPageData
    {
        public int FromProgress { get; set; }
        public string Page { get; set; }
    }
}
