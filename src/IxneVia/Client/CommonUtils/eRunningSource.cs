/*
 * Seven sources a run can start from, Manual through AllaRel.
 */
namespace IxneVia.Client.CommonUtils
{
    public enum eRunningSource
    {
        Manual,
        SCM,
        FromService,
        Schedule,
        Launcher,
        Ixnevia,
        AllaRel
    }
}
