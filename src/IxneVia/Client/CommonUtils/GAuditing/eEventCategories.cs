/*
 * Event categories. None through GamesPlayed take the values 0 to 4.
 */
namespace IxneVia.Client.CommonUtils.GAuditing
{
    public enum eEventCategories
    {
        None,
        Video,
        ScreenCapture,
        GamesManager,
        GamesPlayed,
        /// <summary>
        /// Set explicitly to 7, so no member has the value 5 or 6. Each later member counts up from
        /// here, ending with Apps at 25.
        /// </summary>
        Support = 7,
        Facebook,
        Registration,
        Updates,
        Funnel,
        WidgetUsage,
        Installer,
        HostingSpeeds,
        HostingBandwidth,
        Overlay,
        Settings,
        UsingOWPromo,
        PromoLayer,
        DarkLaunch,
        ODK,
        MemoryReport,
        Funnel2,
        Browser,
        Apps
    }
}
