/*
 * Describes one add-in version by its version number and status, the span from MinimalOWVersion to
 * MaximalOWVersion, and its files. The public constructor sets all five properties from its
 * arguments.
 */
using System;


namespace IxneVia.Client.API
{
    public class MarketplaceVersionData
    {
        /// <summary>
        /// This constructor is internal and leaves all properties at their defaults.
        /// </summary>
        internal MarketplaceVersionData()
        { }

        public MarketplaceVersionData(Version i_Version, eVersionStatus i_Status, Version i_MinimalOWVersion, Version i_MaximalOWVersion, MarketplaceFileData[] i_Files)
        {
            Version = i_Version;
            MinimalOWVersion = i_MinimalOWVersion;
            MaximalOWVersion = i_MaximalOWVersion;
            Status = i_Status;
            Files = i_Files;
        }

        public eVersionStatus Status { get; set; }

        public Version MinimalOWVersion { get; set; }

        public Version MaximalOWVersion { get; set; }

        public Version Version { get; set; }

        public MarketplaceFileData[] Files { get; set; }
    }
}
