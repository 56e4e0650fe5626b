/*
 * Maps the subscribed and subscriptions JSON arrays to string arrays, each left null when its key
 * is absent.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.WsDTO
{
    public class ResponseData
    {
        [JsonProperty("subscribed")]
        public string[] Subscribed { get; set; }
        [JsonProperty("subscriptions")]
        public string[] Subscriptions { get; set; }
    }
}
