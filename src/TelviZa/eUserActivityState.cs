/*
 * User activity states. Zombie is 0, the default, and the other states follow in declaration
 * order.
 */
namespace TelviZa
{
	public enum eUserActivityState
	{
		Zombie = 0,
		Interested,
		WeeklyActive,
		MonthlyActive,
		ZombiePastActive
	}

}
