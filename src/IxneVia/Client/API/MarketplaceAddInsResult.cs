/*
 * Carries the API result code and an array of add-in data.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceAddInsResult
    {
        public eAPIResult Result;
        public MarketplaceAddInData[] Addins;
    }
}
