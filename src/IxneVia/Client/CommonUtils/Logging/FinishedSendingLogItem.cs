/*
 * Callback that reports a log item's ids, message, type id and eLogItemSendState.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public delegate void FinishedSendingLogItem(string i_EId, string i_Message, string i_RandomId, string i_TypeId, eLogItemSendState i_SendState);
}
