/*
 * Windows Error Reporting file types. UserDocument is 1 and Other is 2.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    public enum WER_REGISTER_FILE_TYPE : int
    {
        WerRegFileTypeUserDocument = 1,
        WerRegFileTypeOther
    };
}
