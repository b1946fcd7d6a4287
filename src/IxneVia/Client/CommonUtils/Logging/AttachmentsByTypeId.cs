/*
 * Maps a type id and default attachment flags to the flags to use.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public delegate eLogAttachmentOptions AttachmentsByTypeId(string i_TypeId, eLogAttachmentOptions i_Defaults);
}
