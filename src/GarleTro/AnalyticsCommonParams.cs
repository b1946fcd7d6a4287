namespace GarleTro
{
    /// <summary>
    /// The app the page has selected, sent with the installer's analytics events.
    /// </summary>
    public class AnalyticsCommonParams
    {
        public string SelectedApp { get; set; }
        public string SelectedAppChannel { get; set; }
    }
}
