/*
 * Describes a developer by id, name and add-in ids, plus an AddIns array that is settable from
 * outside the assembly.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceDeveloperData
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string[] AddInIds { get; internal set; }
        public MarketplaceAddInData[] AddIns { get; set; }
    }
}
