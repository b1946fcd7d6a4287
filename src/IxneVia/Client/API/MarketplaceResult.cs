/*
 * Returns the API result with categories, developers, add-ins and add-in visuals as separate
 * arrays, each null until set.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceResult
    {
        public eAPIResult APIResult;

        public MarketplaceCategoryData[] Categories { get; set; }

        public MarketplaceDeveloperData[] Developers { get; set; }

        public MarketplaceAddInData[] AddIns { get; set; }

        public MarketplaceAddInVisualData[] AddInVisuals { get; set; }
    }
}
