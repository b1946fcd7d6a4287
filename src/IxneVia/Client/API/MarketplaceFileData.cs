/*
 * Describes a package file by type, URL and MD5 checksum, which the three-argument constructor
 * sets; Id stays publicly settable.
 */
namespace IxneVia.Client.API
{
    public class MarketplaceFileData
    {
        /// <summary>
        /// The public parameterless constructor leaves all properties unset.
        /// </summary>
        public MarketplaceFileData()
        { }

        public MarketplaceFileData(ePackageFileType i_Type, string i_URL, string i_MD5Checksum)
        {
            Type = i_Type;
            URL = i_URL;
            MD5Checksum = i_MD5Checksum;
        }

        public ePackageFileType Type { get; internal set; }

        public string URL { get; internal set; }

        public string MD5Checksum { get; internal set; }

        public string Id { get; set; }
    }
}
