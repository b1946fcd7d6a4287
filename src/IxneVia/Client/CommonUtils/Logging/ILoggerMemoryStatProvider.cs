/*
 * Exposes a private working set figure as a long.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public interface ILoggerMemoryStatProvider
    {
        long PrivateWorkingSet { get; }
    }
}
