/*
 * Carries a total link count alongside a list of the latest links.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Analytics
{
    using System.Collections.Generic;

    public class SharingLinksResult
    {
        public int TotalLinksCount { get; set; }
        public List<string> LatestLinks { get; set; }
    }
}
