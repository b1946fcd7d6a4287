/*
 * A single member, XMPPDarkLaunchParams, with the value 0.
 */
namespace IxneVia.Client.API
{
	public enum eServerParamKind
	{
		XMPPDarkLaunchParams
	}
}
