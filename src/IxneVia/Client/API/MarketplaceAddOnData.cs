/*
 * Describes one marketplace add-on; outside callers can only read these values, since only this
 * assembly can set them.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceAddOnData
    {
        public string Id { get; internal set; }

        public string Title { get; internal set; }

        /// <summary>
        /// Starts as null until assigned, and callers can still change the array's elements.
        /// </summary>
        public string [] Categories { get; internal set; }

        public string DeveloperId { get; internal set; }

        public MarketplaceVersionData LatestVersion { get; internal set; }
    }
}
