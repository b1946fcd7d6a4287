using System;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class DateHelper
    {
        private static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local time is converted to UTC first. Times out of the
        /// int range, DateTime.MinValue among them, give int.MinValue or int.MaxValue.
        /// </summary>
        public static int ConvertToUnixTimestamp(DateTime date)
        {
            if (date.Kind == DateTimeKind.Local)
                date = date.ToUniversalTime();
            double seconds = Math.Floor((date - s_Epoch).TotalSeconds);
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, seconds));
        }

        public static DateTime ConvertUnixTimeToUTC(long unixTime)
        {
            return s_Epoch.AddSeconds(unixTime);
        }
    }
}
