namespace IxneVia.Client.CommonUtils.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// The string, or an empty string for null.
        /// </summary>
        public static string GetNonNull(this string s)
        {
            return s ?? string.Empty;
        }
    }
}
