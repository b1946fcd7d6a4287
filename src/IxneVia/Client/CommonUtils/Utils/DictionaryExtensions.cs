using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A new dictionary with the entries of both; where a key is in both, the first's value
        /// stays. Either may be null.
        /// </summary>
        public static Dictionary<string, string> Merge(this Dictionary<string, string> first, Dictionary<string, string> second)
        {
            var merged = first == null ? new Dictionary<string, string>() : new Dictionary<string, string>(first);
            if (second != null)
            {
                foreach (KeyValuePair<string, string> pair in second)
                {
                    if (!merged.ContainsKey(pair.Key))
                        merged.Add(pair.Key, pair.Value);
                }
            }
            return merged;
        }
    }
}
