/*
 * Two targets for sending logs: Support and AutoSupport.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public enum eLogSenderTarget
    {
        Support,
        AutoSupport
    }
}
