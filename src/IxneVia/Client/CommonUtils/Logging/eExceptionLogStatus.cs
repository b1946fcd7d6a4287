/*
 * Three stages of an exception log: Created, Enriched and Sending.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
	public enum eExceptionLogStatus
	{
		Created,
		Enriched,
		Sending
	}
}
