/*
 * Holds the outcome of redeeming an app as public fields, pairing a redeem-specific status with a
 * general API result.
 */
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using IxneVia.Client.API;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace
{
    public class dtoRedeemAppResult
    {
        public eRedeemResultStatus Status;
        public string AppID;
        public string AuthorizationKey;
        public string AppName;
        public eAPIResult Result;
    }
}
