/*
 * Pairs a display name with an internal number, both mapped from snake_case JSON keys.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO;

public class ContactDto
{
    [JsonProperty("name")]
    public string Name { get; set; } = default!;

    [JsonProperty("internal_number")]
    public string InternalNumber { get; set; } = default!;
}
