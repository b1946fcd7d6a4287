/*
 * Three update request kinds: Regular, BetaMan and BetaMan2.
 */
namespace IxneVia.Client.API
{
    public enum eUpdateRequest
    {
        Regular,
        BetaMan,
        BetaMan2
    }
}
