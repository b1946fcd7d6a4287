/*
 * Two kinds of update condition: AskAgainInX and TrackHappends.
 */
namespace IxneVia.Client.API
{
    public enum eUpdateConditionType
    {
        AskAgainInX,
        TrackHappends
    }
}
