/*
 * A condition on a user: the user must exist, must not exist, or may exist.
 */
namespace IxneVia.Client.API
{
	public enum eUserStatus
	{
		UserMustExist,
		UserMustNotExist,
		UserCanExist
	}
}
