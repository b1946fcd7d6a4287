namespace IxneVia.Client.CommonUtils.IxneviaAPI.Enums
{
    /// <summary>
    /// Tracking row types sent with IxneviaAPI.Tracking.InsertStats.
    /// </summary>
    public enum eIxneviaTracking
    {
        IxneviaInstalledSuccessfully = 3000,
        GameListDownloadFailed = 5300,
        PreBundledAppDownloadFailed = 5301
    }
}
