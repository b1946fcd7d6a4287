/*
 * Holds one counter result as an integer count and a double value.
 */
namespace IxneVia.Client.API
{
    public class AnalyticsCoutnerResult
    {
        public int Count;
        public double Value;
    }
}
