/*
 * Newtonsoft.Json maps the platform's reply bodies onto these envelopes, and each envelope keeps
 * only the payload under "data". The attribute strings, not the property names, must match the
 * platform's field names, so a property can be renamed without changing what is read. Fields that
 * have no property are dropped on reading.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO
{
    /// <summary>
    /// Reply envelopes of the platform: each payload sits under "data".
    /// </summary>
    public class GetUserResponseDto
    {
        [JsonProperty("data")]
        public UserDto User { get; set; }
    }

    public class GetUsersResponseDto
    {
        [JsonProperty("data")]
        public UserDto[] Users { get; set; }
    }

    public class GetUserDevicesResponseDto
    {
        /// <summary>
        /// The devices of one user and the devices of the whole account use the same item type,
        /// UserDevicesDto.
        /// </summary>
        [JsonProperty("data")]
        public UserDevicesDto[] UserDevices { get; set; }
    }

    public class GetDevicesResponseDto
    {
        [JsonProperty("data")]
        public UserDevicesDto[] Devices { get; set; }
    }

    public class GetDeviceResponseDto
    {
        [JsonProperty("data")]
        public DeviceDto Device { get; set; }
    }

    public class DeviceDto
    {
        /// <summary>
        /// Of a single device's record, only the SIP password is read.
        /// </summary>
        [JsonProperty("sip")]
        public SipDto Sip { get; set; }
    }

    public class SipDto
    {
        [JsonProperty("password")]
        public string Password { get; set; }
    }

    public class GetContactsResponseDto
    {
        [JsonProperty("data")]
        public ContactDto[] Contacts { get; set; }
    }

    public class GetCdrsResponseDto
    {
        [JsonProperty("data")]
        public CdrDto[] Cdrs { get; set; }
    }

    /// <summary>
    /// This class and GeneralResponseDto have no members, so a reply that is read into either of
    /// them keeps none of its fields.
    /// </summary>
    public class QuickCallResponseDto
    {
    }

    public class GeneralResponseDto
    {
    }
}
