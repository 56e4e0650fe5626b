/*
 * Carries consumed and remaining token counts as 64-bit integers mapped to JSON keys.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO
{
    public class TokensDto
    {
        [JsonProperty("consumed")]
        public long Consumed { get; set; }

        [JsonProperty("remaining")]
        public long Remaining { get; set; }
    }
}
