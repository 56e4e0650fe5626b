/*
 * Maps one registered user device to and from JSON with Newtonsoft.Json, parsing creation, update
 * and registration timestamps as DateTimeOffset.
 */
using Newtonsoft.Json;
using System;

namespace Device.T2600Hz.Client.DTO
{
    public class UserDeviceDto
    {
        /// <summary>
        /// Non-nullable, so an absent key leaves the default DateTimeOffset rather than null.
        /// </summary>
        [JsonProperty("date_created")]
        public DateTimeOffset DateCreated { get; set; }

        [JsonProperty("date_updated")]
        public DateTimeOffset DateUpdated { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a null value is left out when writing and a JSON null is
        /// skipped when reading.
        /// </summary>
        [JsonProperty("app_version", NullValueHandling = NullValueHandling.Ignore)]
        public string AppVersion { get; set; }

        [JsonProperty("date_registered", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? DateRegistered { get; set; }
    }
}
