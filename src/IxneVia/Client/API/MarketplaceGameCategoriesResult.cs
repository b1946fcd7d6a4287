/*
 * Carries the API result, named APIResult here, and an array of categories.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceGameCategoriesResult
    {
        public eAPIResult APIResult;

        public MarketplaceCategoryData[] Categories { get; set; }
    }
}
