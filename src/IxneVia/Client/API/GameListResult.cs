/*
 * Reports a game list's result, status and version, plus three URLs that start as empty strings,
 * not null.
 */
namespace IxneVia.Client.API
{
    public class GameListResult
    {
        public eAPIResult Result;
        public eGameListStatus GameListStatus;
        public int GameListVersion;
        public string GameListURL = "";
        public string GameListGzipURL = "";
        public string GameListGzipDiffURL = "";
    }
}
