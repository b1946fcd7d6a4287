using System;

namespace IxneVia.Client.CommonUtils
{
    public static class CurrentUserUtils
    {
        /// <summary>
        /// The current user's special folder.
        /// </summary>
        public static string GetFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }
    }
}
