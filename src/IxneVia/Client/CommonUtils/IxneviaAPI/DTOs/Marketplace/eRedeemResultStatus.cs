/*
 * Tells whether a redeem succeeded or failed.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace
{
    public enum eRedeemResultStatus
    {
        Success,
        Failed
    }
}
