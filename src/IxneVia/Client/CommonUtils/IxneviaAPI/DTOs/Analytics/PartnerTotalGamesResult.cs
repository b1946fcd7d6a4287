/*
 * Holds a partner's per-game analytics totals in a string-keyed dictionary.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Analytics
{
    using System.Collections.Generic;

    public class PartnerTotalGamesResult
    {
        public Dictionary<string, TotalSingleGameEntry> Games { get; set; }
    }
}
