/*
 * Holds the JSON shapes for a user and for the devices attached to a user, mapped to snake_case
 * keys with Newtonsoft.Json attributes. UserDevicesDto is a flat record of one device, tied to a
 * user by OwnerId, while UserDto nests several sub-objects for interface settings, caller ID and
 * restrictions.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO
{
    public class UserDevicesDto
    {
        [JsonProperty("device_type")]
        public string DeviceType { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("hotdesked")]
        public bool Hotdesked { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("owner_id")]
        public string OwnerId { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }

    public class UserDto
    {
        /// <summary>
        /// Each bool member is false when its key is absent from incoming JSON, which cannot be
        /// told apart from an explicit false.
        /// </summary>
        [JsonProperty("vm_to_email_enabled")]
        public bool VmToEmailEnabled { get; set; }

        [JsonProperty("verified")]
        public bool Verified { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("ui_metadata")]
        public UiMetadata UiMetadata { get; set; }

        [JsonProperty("ui_help")]
        public UiHelp UiHelp { get; set; }

        [JsonProperty("ui_flags")]
        public UiFlags UiFlags { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        [JsonProperty("send_email_on_creation")]
        public bool SendEmailOnCreation { get; set; }

        /// <summary>
        /// Ringtones, MusicOnHold and ContactList all reuse the CallRestriction type, so their JSON
        /// is read into the same shape as call_restriction, and with default Newtonsoft settings
        /// any key not declared on that type is dropped.
        /// </summary>
        [JsonProperty("ringtones")]
        public CallRestriction Ringtones { get; set; }

        [JsonProperty("require_password_update")]
        public bool RequirePasswordUpdate { get; set; }

        [JsonProperty("priv_level")]
        public string PrivLevel { get; set; }

        [JsonProperty("presence_id")]
        public string PresenceId { get; set; }

        [JsonProperty("music_on_hold")]
        public CallRestriction MusicOnHold { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("hotdesk")]
        public Hotdesk Hotdesk { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("ctu")]
        public Ctu Ctu { get; set; }

        [JsonProperty("contact_list")]
        public CallRestriction ContactList { get; set; }

        [JsonProperty("caller_id")]
        public CallerId CallerId { get; set; }

        [JsonProperty("call_restriction")]
        public CallRestriction CallRestriction { get; set; }

        /// <summary>
        /// This key is camelCase, unlike the rest, so changing it to snake_case would stop the
        /// value from binding.
        /// </summary>
        [JsonProperty("appList")]
        public string[] AppList { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// The leading underscore is part of the key; removing it from the attribute would leave
        /// this property null on reading.
        /// </summary>
        [JsonProperty("_read_only")]
        public ReadOnly ReadOnly { get; set; }
    }
}
