using Newtonsoft.Json;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class JsonUtils
    {
        public static string Serialize(this object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        /// <summary>
        /// Throws on text that is not JSON of that type.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The default of T (null) on a null or bad input, instead of throwing.
        /// </summary>
        public static T TryDeserializing<T>(string json)
        {
            try
            {
                return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
    }
}
