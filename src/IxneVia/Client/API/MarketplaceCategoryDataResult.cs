/*
 * Carries the API result code and an array of category data.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceCategoryDataResult
    {
        public eAPIResult Result;
        public MarketplaceCategoryData[] Categories;
    }
}
