/*
 * Kinds of files in a package: Content and six image variants.
 */
namespace IxneVia.Client.API
{
    public enum ePackageFileType
    {
        Content,
        IconRegular,
        IconMouseOver,
        LargeImage,
        SmallImage,
        AppImage,
        Image
    }
}
