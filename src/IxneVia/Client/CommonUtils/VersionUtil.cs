using System;
using System.IO;
using System.Linq;

namespace IxneVia.Client.CommonUtils
{
    public static class VersionUtil
    {
        /// <summary>
        /// Compares two dotted versions part by part: negative, zero or positive as v1 is older,
        /// the same or newer. A part that is not a number counts as 0.
        /// </summary>
        public static int Compare(string v1, string v2)
        {
            int[] left = Parts(v1);
            int[] right = Parts(v2);
            for (int i = 0; i < Math.Max(left.Length, right.Length); i++)
            {
                int difference = (i < left.Length ? left[i] : 0).CompareTo(i < right.Length ? right[i] : 0);
                if (difference != 0)
                    return difference;
            }
            return 0;
        }

        /// <summary>
        /// The names of the folder's sub-folders that are versions, newest first when descending.
        /// </summary>
        public static string[] GetOrderedVersionsFolders(string dir, bool descending)
        {
            Version version;
            string[] names = Directory.GetDirectories(dir).Select(Path.GetFileName).Where(name => Version.TryParse(name, out version)).ToArray();
            Array.Sort(names, Compare);
            if (descending)
                Array.Reverse(names);
            return names;
        }

        private static int[] Parts(string version)
        {
            return (version ?? string.Empty).Split('.').Select(part => { int number; return int.TryParse(part, out number) ? number : 0; }).ToArray();
        }
    }
}
