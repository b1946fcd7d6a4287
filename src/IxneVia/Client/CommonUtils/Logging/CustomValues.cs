using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Additional debug data attached to a log item, as name and value pairs.
    /// </summary>
    public class CustomValues : Dictionary<string, string>
    {
        public override string ToString()
        {
            return string.Join(", ", this.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
