/*
 * Pairs an upload URL with a file name as plain data.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    public class UploadFileResult
    {
        public string UploadUrl { get; set; }
        public string FileName { get; set; }
    }
}
