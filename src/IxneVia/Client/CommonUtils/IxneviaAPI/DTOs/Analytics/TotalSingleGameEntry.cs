/*
 * Plain data holder for one game's totals: starts, unique starts and play time in seconds.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Analytics
{
    public class TotalSingleGameEntry
    {
        public string GameId { get; set; }
        public long GamesStarted { get; set; }
        public long UniqueGamesStarted { get; set; }
        public long TotalPlayTimeInSec { get; set; }
    }
}
