/*
 * A static helper that hands the flag test to Enum.HasFlag on the first value.
 */
using System;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class EnumExtensions
    {
        public static bool HasFlag(Enum value, Enum flag)
        {
            return value.HasFlag(flag);
        }
    }
}
