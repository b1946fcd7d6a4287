/*
 * Tells a first handling apart from a second or later one.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
	public enum eHandleKind
	{
		FirstTime,
		SecondAndAbove
	}
}
