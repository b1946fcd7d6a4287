/*
 * Four ordered levels, None through High. None is 0 and is the default.
 */
namespace IxneVia.Client.API
{
    public enum eIntrusiveAdLevel
    {
        None,
        Low,
        Mid,
        High
    }
}
