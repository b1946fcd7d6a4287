/*
 * Holds a backslash-separated steamapps path fragment shared by detection code.
 */
namespace GarleTro.WareDetection
{
    public static class Constants {
        public static readonly string kSteamappsPathPart = "steam\\steamapps";
    }
}
