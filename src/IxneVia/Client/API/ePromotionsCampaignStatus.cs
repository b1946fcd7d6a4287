/*
 * Three campaign states: Active, Paused or Inactive. Active is 0.
 */
namespace IxneVia.Client.API
{
	public enum ePromotionsCampaignStatus
	{
		Active,
		Paused,
		Inactive
	}
}
