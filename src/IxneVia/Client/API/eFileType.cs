/*
 * Names the kinds of file an app can carry, by fixed numbers.
 */
namespace IxneVia.Client.API
{
    public enum eFileType : int {Content = 0, IconRegular = 1, IconMouseOver = 2, LargeImage = 3, SmallImage = 4, AppImage = 5, Image = 6}
}
