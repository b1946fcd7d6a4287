/*
 * JSON form of one install-detection rule. HintType picks the discoverer in GameDetector, and each
 * discoverer reads HintPath and HintKey its own way, for example as a registry key and a value
 * name. All keys are optional on read, and null ones are left out on write.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarleTro.WareDetection
{
    public class GameDetectionHint
    {

        [JsonProperty("hintType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public GameDetectionHintType HintType { get; set; }

        [JsonProperty("hintPath", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HintPath { get; set; }

        [JsonProperty("hintKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HintKey { get; set; }

        [JsonProperty("hintOptions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public GameDetectionHintOption HintOptions { get; set; }


        /// <summary>
        /// ToJson and FromJson are a round trip through Json.NET using the attribute settings
        /// above.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static GameDetectionHint FromJson(string data)
        {
           return JsonConvert.DeserializeObject<GameDetectionHint>(data);
        }
    }
}
