/*
 * Maps an event message from the websocket onto properties named by the snake_case keys in its
 * JSON.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.WsDTO
{
    public class EventDto
    {
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("subscribed_key")]
        public string SubscribedKey { get; set; }
        [JsonProperty("subscription_key")]
        public string SubscriptionKey { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("routing_key")]
        public string RoutingKey { get; set; }
        /// <summary>
        /// The JSON data object is read into CallEventDto, so its fields decide which call details
        /// survive conversion.
        /// </summary>
        [JsonProperty("data")]
        public CallEventDto CallEvent { get; set; }
    }       
}
