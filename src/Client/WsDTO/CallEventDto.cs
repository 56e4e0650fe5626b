/*
 * Defines the plain data classes that a call-event JSON object is deserialized into with
 * Newtonsoft.Json. CallEventDto holds the top-level event, channel, caller and switch fields.
 * Three nested classes receive the custom_channel_vars, custom_sip_headers and other_leg
 * sub-objects. Each property is bound to its snake_case key by a JsonProperty attribute, so a C#
 * name can be renamed freely, but the attribute string must match the wire key exactly. The
 * classes carry no logic and keep no state beyond their own properties.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.WsDTO
{
   /// <summary>
   /// A key missing from the JSON leaves the property at its default: null for strings and nested
   /// objects, and 0 for the two long timestamps, so an absent timestamp cannot be told apart from
   /// a zero one.
   /// </summary>
   public class CallEventDto
    {
        /// <summary>
        /// The JSON carries two separate timestamps, event_timestamp here and timestamp below.
        /// Both are kept as raw numbers and neither is converted here.
        /// </summary>
        [JsonProperty("event_timestamp")]
        public long EventTimestamp { get; set; }
        /// <summary>
        /// Category and name are free strings, and this type enforces no set of allowed values for
        /// them.
        /// </summary>
        [JsonProperty("event_category")]
        public string EventCategory { get; set; }
        [JsonProperty("event_name")]
        public string EventName { get; set; }
        [JsonProperty("msg_id")]
        public string MsgId { get; set; }
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
        [JsonProperty("call_id")]
        public string CallId { get; set; }
        /// <summary>
        /// Unlike the two long timestamps, the channel creation time arrives as a string and is
        /// stored unparsed.
        /// </summary>
        [JsonProperty("channel_created_time")]
        public string ChannelCreatedTime { get; set; }
        [JsonProperty("domain_name")]
        public string DomainName { get; set; }
        [JsonProperty("app_name")]
        public string AppName { get; set; }
        [JsonProperty("app_version")]
        public string AppVersion { get; set; }
        [JsonProperty("channel_endpoint_name")]
        public string ChannelEndpointName { get; set; }
        [JsonProperty("call_direction")]
        public string CallDirection { get; set; }
        [JsonProperty("channel_state")]
        public string ChannelState { get; set; }
        [JsonProperty("channel_call_state")]
        public string ChannelCallState { get; set; }
        [JsonProperty("channel_name")]
        public string ChannelName { get; set; }
        [JsonProperty("channel_answer_state")]
        public string ChannelAnswerState { get; set; }
        [JsonProperty("caller_id_number")]
        public string CallerIdNumber { get; set; }
        [JsonProperty("caller_id_name")]
        public string CallerIdName { get; set; }
        [JsonProperty("caller_profile")]
        public string CallerProfile { get; set; }
        [JsonProperty("caller_context")]
        public string CallerContext { get; set; }
        [JsonProperty("caller_dialplan")]
        public string CallerDialplan { get; set; }
        [JsonProperty("callee_id_number")]
        public string CalleeIdNumber { get; set; }
        [JsonProperty("callee_id_name")]
        public string CalleeIdName { get; set; }
        [JsonProperty("from_tag")]
        public string FromTag { get; set; }
        /// <summary>
        /// presence_id also appears inside custom_channel_vars; the two are bound to separate
        /// properties and are not kept in step.
        /// </summary>
        [JsonProperty("presence_id")]
        public string PresenceId { get; set; }
        [JsonProperty("media_server")]
        public string MediaServer { get; set; }
        [JsonProperty("switch_hostname")]
        public string SwitchHostname { get; set; }
        [JsonProperty("switch_nodename")]
        public string SwitchNodename { get; set; }
        [JsonProperty("switch_url")]
        public string SwitchUrl { get; set; }
        [JsonProperty("switch_uri")]
        public string SwitchUri { get; set; }
        /// <summary>
        /// The other_leg_* values are flat top-level keys, distinct from the nested other_leg
        /// object bound further down.
        /// </summary>
        [JsonProperty("other_leg_direction")]
        public string OtherLegDirection { get; set; }
        [JsonProperty("other_leg_caller_id_name")]
        public string OtherLegCallerIdName { get; set; }
        [JsonProperty("other_leg_caller_id_number")]
        public string OtherLegCallerIdNumber { get; set; }
        [JsonProperty("other_leg_destination_number")]
        public string OtherLegDestinationNumber { get; set; }
        [JsonProperty("other_leg_call_id")]
        public string OtherLegCallId { get; set; }
        /// <summary>
        /// OtherLeg declares no properties, so nothing inside the other_leg object is captured;
        /// only whether the object was present (non-null) survives.
        /// </summary>
        [JsonProperty("other_leg")]
        public OtherLeg OtherLeg { get; set; }
        [JsonProperty("user_agent")]
        public string UserAgent { get; set; }
        [JsonProperty("custom_channel_vars")]
        public CustomChannelVars CustomChannelVars { get; set; }
        [JsonProperty("custom_sip_headers")]
        public CustomSipHeaders CustomSipHeaders { get; set; }
        /// <summary>
        /// request, to and from keep their raw strings alongside the separate *_uri keys, and none
        /// of them is parsed here.
        /// </summary>
        [JsonProperty("request")]
        public string Request { get; set; }
        [JsonProperty("to")]
        public string To { get; set; }
        [JsonProperty("to_uri")]
        public string ToUri { get; set; }
        [JsonProperty("from")]
        public string From { get; set; }
        [JsonProperty("from_uri")]
        public string FromUri { get; set; }
        /// <summary>
        /// caller_destination_number, to_did and destination_number are three independent keys, and
        /// nothing in this type chooses between them.
        /// </summary>
        [JsonProperty("caller_destination_number")]
        public string CallerDestinationNumber { get; set; }
        [JsonProperty("to_did")]
        public string ToDid { get; set; }
        [JsonProperty("destination_number")]
        public string DestinationNumber { get; set; }
        [JsonProperty("server_id")]
        public string ServerId { get; set; }
    }

    /// <summary>
    /// Bound from custom_channel_vars; CallEventDto.CustomChannelVars stays null when that key is
    /// absent.
    /// </summary>
    public class CustomChannelVars
    {
        [JsonProperty("account_id")]
        public string AccountId { get; set; }
        [JsonProperty("account_name")]
        public string AccountName { get; set; }
        [JsonProperty("account_realm")]
        public string AccountRealm { get; set; }
        [JsonProperty("application_name")]
        public string ApplicationName { get; set; }
        [JsonProperty("application_node")]
        public string ApplicationNode { get; set; }
        [JsonProperty("authorizing_id")]
        public string AuthorizingId { get; set; }
        [JsonProperty("authorizing_type")]
        public string AuthorizingType { get; set; }
        [JsonProperty("bridge_id")]
        public string BridgeId { get; set; }
        /// <summary>
        /// The bool properties in this class are non-nullable, so an absent key reads as false, and
        /// Newtonsoft.Json rejects an explicit JSON null for them with a serialization error.
        /// </summary>
        [JsonProperty("caller_privacy_name")]
        public bool CallerPrivacyName { get; set; }
        [JsonProperty("caller_privacy_number")]
        public bool CallerPrivacyNumber { get; set; }
        [JsonProperty("channel_authorized")]
        public bool ChannelAuthorized { get; set; }
        [JsonProperty("ecallmgr_code")]
        public string EcallmgrCode { get; set; }
        [JsonProperty("fetch_id")]
        public string FetchId { get; set; }
        [JsonProperty("global_resource")]
        public bool GlobalResource { get; set; }
        [JsonProperty("owner_id")]
        public string OwnerId { get; set; }
        [JsonProperty("realm")]
        public string Realm { get; set; }
        [JsonProperty("register_overwrite_notify")]
        public bool RegisterOverwriteNotify { get; set; }
        [JsonProperty("suppress_unregister_notifications")]
        public bool SuppressUnregisterNotifications { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("reseller_id")]
        public string ResellerId { get; set; }
        [JsonProperty("call_interaction_id")]
        public string CallInteractionId { get; set; }
        [JsonProperty("call_interaction_is_root")]
        public bool CallInteractionIsRoot { get; set; }
        [JsonProperty("presence_id")]
        public string PresenceId { get; set; }
        [JsonProperty("privacy_hide_number")]
        public bool PrivacyHideNumber { get; set; }
        [JsonProperty("privacy_hide_name")]
        public bool PrivacyHideName { get; set; }
    }

    /// <summary>
    /// Holds three header values under their snake_case keys; any other key in custom_sip_headers
    /// has no property to land in.
    /// </summary>
    public class CustomSipHeaders
    {
        [JsonProperty("x_auth_ip")]
        public string XAuthIp { get; set; }
        [JsonProperty("x_kazoo_aor")]
        public string XKazooAor { get; set; }
        [JsonProperty("x_proxy_core_uuid")]
        public string XProxyCoreUuid { get; set; }
    }

    public class OtherLeg
    {
    }
}
