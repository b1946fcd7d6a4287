/*
 * Pairs a numeric game id with its title for game lists.
 */
namespace IxneVia.Client.API
{
    public class GameListGameInfo
    {
        public int GameId { get; set; }
        public string GameTitle { get; set; }
    }
}
