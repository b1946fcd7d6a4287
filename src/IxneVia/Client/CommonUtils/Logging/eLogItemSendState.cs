/*
 * Whether a log item is not sent yet, or was sent with or without logs required.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public enum eLogItemSendState
    {
        NotSentYet,
        SentNoLogsRequired,
        SentLogRequired
    }
}
