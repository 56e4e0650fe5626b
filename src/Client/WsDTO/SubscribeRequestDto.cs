/*
 * Subscription request message with an action, an auth token and a request id at the top level.
 * The account id and binding sit nested under data, and every property is serialized to its
 * snake_case key.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.WsDTO;

public class SubscribeRequestDto
{
    [JsonProperty("action")]
    public string Action { get; set; } = default!;

    [JsonProperty("auth_token")]
    public string AuthToken { get; set; } = default!;

    [JsonProperty("request_id")]
    public string RequestId { get; set; } = default!;

    [JsonProperty("data")]
    public SubscribeRequestDataDto Data { get; set; } = default!;
}

public class SubscribeRequestDataDto
{
    [JsonProperty("account_id")]
    public string AccountId { get; set; } = default!;

    [JsonProperty("binding")]
    public string Binding { get; set; } = default!;
}
