/*
 * Names three aggregates: a sum, a count and a sum of squares.
 */
namespace IxneVia.Client.API
{
    public enum eCounterValue
    {
        sum,
        count,
        squareSum
    }
}
