/*
 * Marks a version as Regular, which is 0 and the default, or as Invalid.
 */
namespace IxneVia.Client.API
{
	public enum eVersionStatus
	{
		Regular,
		Invalid
	}
}
