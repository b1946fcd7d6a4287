/*
 * JSON-mapped pair of a value of any type and a type name; Required.Always makes deserialization
 * fail when either key is missing or null.
 */
using Newtonsoft.Json;

namespace GarleTro.WareDetection
{
    public class Detection
    {
        [JsonProperty("value", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public object Value { get; set; }

        [JsonProperty("type", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
    }

}
