/*
 * Describes the JSON body for placing a call: MakeCallDto holds the application to run, caller and
 * callee identity, timeout and media options, plus an array of Endpoint objects to dial.
 * Newtonsoft.Json maps each property to its snake_case key through JsonProperty, so C# names can
 * change freely but the key strings must match what the receiving side expects. The nested classes
 * are plain holders that neither validate nor fill defaults.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO
{
    /// <summary>
    /// The bools and Timeout are value types, so an instance built without setting them still holds
    /// false or 0 when written out.
    /// </summary>
    public class MakeCallDto
    {
        [JsonProperty("application_name")]
        public string ApplicationName { get; set; }

        [JsonProperty("application_data")]
        public ApplicationData ApplicationData { get; set; }

        [JsonProperty("continue_on_fail")]
        public bool ContinueOnFail { get; set; }

        [JsonProperty("custom_application_vars")]
        public CustomApplicationVars CustomApplicationVars { get; set; }

        [JsonProperty("custom_channel_vars")]
        public DataCustomChannelVars CustomChannelVars { get; set; }

        [JsonProperty("dial_endpoint_method")]
        public string DialEndpointMethod { get; set; }

        [JsonProperty("endpoints")]
        public Endpoint[] Endpoints { get; set; }

        [JsonProperty("export_custom_channel_vars")]
        public string[] ExportCustomChannelVars { get; set; }

        [JsonProperty("ignore_early_media")]
        public bool IgnoreEarlyMedia { get; set; }

        [JsonProperty("media")]
        public string Media { get; set; }

        [JsonProperty("outbound_callee_id_name")]
        public string OutboundCalleeIdName { get; set; }

        [JsonProperty("outbound_callee_id_number")]
        public string OutboundCalleeIdNumber { get; set; }

        [JsonProperty("outbound_caller_id_name")]
        public string OutboundCallerIdName { get; set; }

        [JsonProperty("outbound_caller_id_number")]
        public string OutboundCallerIdNumber { get; set; }

        [JsonProperty("timeout")]
        public long Timeout { get; set; }
    }

    public class ApplicationData
    {
        [JsonProperty("route")]
        public string Route { get; set; }
    }

    /// <summary>
    /// Has no properties, so an instance serializes to an empty object, and with default Newtonsoft
    /// settings any keys in incoming JSON are dropped on reading.
    /// </summary>
    public class CustomApplicationVars
    {
    }

    public class DataCustomChannelVars
    {
        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("inherit_codec")]
        public bool InheritCodec { get; set; }

        [JsonProperty("authorizing_type")]
        public string AuthorizingType { get; set; }

        [JsonProperty("authorizing_id")]
        public string AuthorizingId { get; set; }

        [JsonProperty("retain_cid")]
        public bool RetainCid { get; set; }
    }

    public class Endpoint
    {
        [JsonProperty("invite_format")]
        public string InviteFormat { get; set; }

        [JsonProperty("privacy_method")]
        public string PrivacyMethod { get; set; }

        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("endpoint_id")]
        public string EndpointId { get; set; }

        [JsonProperty("endpoint_uri")]
        public string EndpointUri { get; set; }

        [JsonProperty("presence_id")]
        public string PresenceId { get; set; }

        [JsonProperty("custom_channel_vars")]
        public EndpointCustomChannelVars CustomChannelVars { get; set; }

        /// <summary>
        /// Uses the member-less CustomApplicationVars type, so a set value can only be written as
        /// an empty object.
        /// </summary>
        [JsonProperty("custom_sip_headers")]
        public CustomApplicationVars CustomSipHeaders { get; set; }

        [JsonProperty("flags")]
        public Flags Flags { get; set; }

        /// <summary>
        /// Like CustomSipHeaders and EndpointActions, this uses the member-less type, so all three
        /// keys are written only as empty objects or null.
        /// </summary>
        [JsonProperty("metaflows")]
        public CustomApplicationVars Metaflows { get; set; }

        [JsonProperty("endpoint_actions")]
        public CustomApplicationVars EndpointActions { get; set; }

        [JsonProperty("outbound_call_id")]
        public string OutboundCallId { get; set; }
    }

    public class EndpointCustomChannelVars
    {
        [JsonProperty("auto_answer")]
        public bool AutoAnswer { get; set; }
    }

    public class Flags
    {
        /// <summary>
        /// Typed as object[], so Newtonsoft reads primitive elements as .NET values and nested
        /// objects or arrays as JToken instances.
        /// </summary>
        [JsonProperty("dynamic")]
        public object[] Dynamic { get; set; }

        [JsonProperty("static")]
        public object[] Static { get; set; }
    }
}
