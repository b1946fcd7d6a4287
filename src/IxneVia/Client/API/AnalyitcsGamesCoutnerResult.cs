/*
 * Adds a game id to an analytics counter's count and value.
 */
namespace IxneVia.Client.API
{
    public class AnalyitcsGamesCoutnerResult : AnalyticsCoutnerResult
    {
        public int GameId;
    }
}
