/*
 * Gives a category an id, a title and one associated file.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceCategoryData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public MarketplaceFileData File { get; set; }
    }
}
