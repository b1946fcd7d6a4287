/*
 * Models a detected game as JSON for reporting. The ShouldSerialize methods follow the Json.NET
 * convention and return false, so ToJson writes only id, name and dateModified, while FromJson can
 * still read the hint lists. Get wraps that JSON in a Detection of type game.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarleTro.WareDetection
{
    public class Game : IWare
    {
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("dateModified", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long DateModified { get; set; }

        [JsonProperty("gameDetectionHints", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<GameDetectionHint> GameDetectionHints { get; set; }

        [JsonProperty("lastPlayDetectionHints", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<LastPlayHint> LastPlayDetectionHints { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute; it is filled in by detection and, through
        /// ShouldSerializeInstallPath, is never written out.
        /// </summary>
        public string InstallPath { get; set; }

        public bool ShouldSerializeGameDetectionHints()
        {
            return false;
        }

        public bool ShouldSerializeLastPlayDetectionHints()
        {
            return false;
        }

        public bool ShouldSerializeLastPlayHints()
        {
            return false;
        }

        public bool ShouldSerializeInstallPath()
        {
            return false;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Game FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Game>(data);
        }

        public Detection Get()
        {
            return new Detection() { Value = ToJson(), Type = "game" };
        }
    }

    /// <summary>
    /// Required.Always makes deserialization throw when the games array is absent.
    /// </summary>
    class GamesDatabase
    {
        [JsonProperty("games", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public List<Game> Games { get; set; }
    }
}
