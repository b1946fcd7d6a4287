/*
 * Carries the API result code and one developer's data.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceDeveloperDataResult
    {
        public eAPIResult Result;
        public MarketplaceDeveloperData DeveloperData;
    }
}
