using System.Globalization;
using System.Threading;

namespace IxneVia.Client.CommonUtils
{
    public static class CultureHelper
    {
        /// <summary>
        /// The culture the process started with, before the installer switches its UI language.
        /// </summary>
        public static CultureInfo OriginalCulture { get; } = Thread.CurrentThread.CurrentCulture;
    }
}
