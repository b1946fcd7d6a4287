/*
 * Describes one marketplace add-in by its identity, titles, assembly, developer id, categories and
 * available versions. Developer and Visual data are attached after construction. The public
 * constructor sets the properties from its arguments but leaves Developer and Visual null, so code
 * that reads them must allow for that. Their setters, like AssemblyName's, are public, while the
 * other setters are internal.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceAddInData
    {
        /// <summary>
        /// This constructor is internal and leaves every property null.
        /// </summary>
        internal MarketplaceAddInData()
        { }

        public MarketplaceAddInData(string i_Name,
                                    string i_PackageId,
                                    string i_Title,
                                    string i_FullTitle,
                                    string i_AssemblyName,
                                    string i_DeveloperId,
                                    string i_MoreInfoURL,
                                    string[] i_Categories,
                                    MarketplaceVersionData[] i_Versions)
        {
            Name = i_Name;
            PackageId = i_PackageId;
            Title = i_Title;
            // There is no separate argument, so ShortTitle starts equal to Title.
            ShortTitle = i_Title;
            FullTitle = i_FullTitle;
            AssemblyName = i_AssemblyName;
            MoreInfoURL = i_MoreInfoURL;
            DeveloperId = i_DeveloperId;
            Categories = i_Categories;
            Versions = i_Versions;
        }

        public string Name { get; internal set; }

        public string PackageId { get; internal set; }

        public string Title { get; internal set; }

        public string ShortTitle { get; internal set; }

        public string FullTitle { get; internal set; }

        public string AssemblyName { get; set; }

        public string MoreInfoURL { get; internal set; }

        public string[] Categories { get; internal set; }

        public string DeveloperId { get; internal set; }

        public MarketplaceDeveloperData Developer { get; set; }

        public MarketplaceVersionData[] Versions { get; internal set; }

        public MarketplaceAddInVisualData Visual { get; set; }
    }
}
