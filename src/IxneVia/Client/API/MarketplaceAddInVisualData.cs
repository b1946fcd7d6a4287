/*
 * Pairs a package id with an IsWide flag, both publicly settable.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceAddInVisualData
    {
        public string PackageId { get; set; }

        public bool IsWide { get; set; }
    }
}
