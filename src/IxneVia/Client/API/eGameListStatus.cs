/*
 * Two states for a game list: up to date, or needing an update.
 */
namespace IxneVia.Client.API
{
	public enum eGameListStatus
	{
		UpToDate,
		UpdateNeeded
	}
}
