/*
 * Supplies extra information as a dictionary from string keys to object values.
 */
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Logging
{
    public interface IAdditionalInfo
    {
        System.Collections.Generic.IDictionary<string, object> GetInfo();
    }
}
