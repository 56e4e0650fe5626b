/*
 * Maps a signature's algorithm, secret and type to and from the JSON keys algo, secret and type.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client
{
    public class SignatureDto
    {
        [JsonProperty("algo")]
        public string Algo { get; set; }

        [JsonProperty("secret")]
        public string Secret { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
