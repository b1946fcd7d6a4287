/*
 * Up to date, update needed, or a mandatory update needed.
 */
namespace IxneVia.Client.API
{
    public enum eUpdateStatus
    {
        UpToDate,
        UpdateNeeded,
        MandatoryUpdateNeeded
    }
}
