/*
 * Carries the API result code and an integer array of game ids.
 */
namespace IxneVia.Client.API
{
    public class InstalledGamesResult
    {
        public eAPIResult Result;
        public int[] RequiredGameIdsIcons;
    }
}
