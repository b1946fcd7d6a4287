/*
 * JSON form of one last-play rule. HintType selects the discoverer in LastPlayDetector, which
 * receives HintPath and HintKey as its two arguments; keys are optional on read and nulls are
 * omitted on write.
 */
using Newtonsoft.Json;

namespace GarleTro.WareDetection
{
    public class LastPlayHint
    {
        [JsonProperty("hintType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public LastPlayHintType HintType { get; set; }

        [JsonProperty("hintPath", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HintPath { get; set; }

        [JsonProperty("hintKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HintKey { get; set; }


        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static LastPlayHint FromJson(string data)
        {
            return JsonConvert.DeserializeObject<LastPlayHint>(data);
        }
    }
}
