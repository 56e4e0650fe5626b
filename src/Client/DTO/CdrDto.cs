/*
 * Typed record of one call-detail entry, read with Newtonsoft.Json, with each property mapped to
 * its snake_case JSON key. The same moment arrives in several forms. The timestamp, datetime,
 * unix_timestamp, unix_timestamp_micro and rfc_1036 fields are kept as raw strings, while iso_8601
 * and iso_8601_combined are parsed into DateTime.
 */
using System;
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO;

public class CdrDto
{
    [JsonProperty("id")]
    public string Id { get; set; } = default!;

    [JsonProperty("call_id")]
    public string CallId { get; set; } = default!;

    [JsonProperty("caller_id_number")]
    public string CallerIdNumber { get; set; } = default!;

    [JsonProperty("caller_id_name")]
    public string CallerIdName { get; set; } = default!;

    [JsonProperty("callee_id_number")]
    public string CalleeIdNumber { get; set; } = default!;

    [JsonProperty("callee_id_name")]
    public string CalleeIdName { get; set; } = default!;

    /// <summary>
    /// Duration and billing time are whole-second longs. A missing key leaves them at 0, not null,
    /// so an absent value looks the same as a zero-length call.
    /// </summary>
    [JsonProperty("duration_seconds")]
    public long DurationSeconds { get; set; } = default!;

    [JsonProperty("billing_seconds")]
    public long BillingSeconds { get; set; } = default!;

    [JsonProperty("timestamp")]
    public string Timestamp { get; set; } = default!;

    [JsonProperty("hangup_cause")]
    public string HangupCause { get; set; } = default!;

    [JsonProperty("other_leg_call_id")]
    public string OtherLegCallId { get; set; } = default!;

    [JsonProperty("owner_id")]
    public string OwnerId { get; set; } = default!;

    [JsonProperty("to")]
    public string To { get; set; } = default!;

    [JsonProperty("from")]
    public string From { get; set; } = default!;

    [JsonProperty("direction")]
    public string Direction { get; set; } = default!;

    [JsonProperty("request")]
    public string Request { get; set; } = default!;

    [JsonProperty("authorizing_id")]
    public string AuthorizingId { get; set; } = default!;

    /// <summary>
    /// Cost is held as a long, so it carries only whole numbers and reads 0 when the key is
    /// missing, while Rate beside it stays a string.
    /// </summary>
    [JsonProperty("cost")]
    public long Cost { get; set; } = default!;

    [JsonProperty("dialed_number")]
    public string DialedNumber { get; set; } = default!;

    [JsonProperty("calling_from")]
    public string CallingFrom { get; set; } = default!;

    [JsonProperty("datetime")]
    public string Datetime { get; set; } = default!;

    /// <summary>
    /// Unix timestamps are stored as strings here and must be parsed before any arithmetic.
    /// </summary>
    [JsonProperty("unix_timestamp")]
    public string UnixTimestamp { get; set; } = default!;

    [JsonProperty("unix_timestamp_micro")]
    public string UnixTimestampMicro { get; set; } = default!;

    [JsonProperty("rfc_1036")]
    public string Rfc1036 { get; set; } = default!;

    /// <summary>
    /// Unlike the string timestamps, these two are converted by the serializer into DateTime. A
    /// missing key yields DateTime.MinValue.
    /// </summary>
    [JsonProperty("iso_8601")]
    public DateTime Iso8601 { get; set; } = default!;

    [JsonProperty("iso_8601_combined")]
    public DateTime Iso8601_Combined { get; set; } = default!;

    [JsonProperty("call_type")]
    public string CallType { get; set; } = default!;

    [JsonProperty("rate")]
    public string Rate { get; set; } = default!;

    [JsonProperty("rate_name")]
    public string RateName { get; set; } = default!;

    [JsonProperty("bridge_id")]
    public string BridgeId { get; set; } = default!;

    [JsonProperty("recording_url")]
    public string RecordingUrl { get; set; } = default!;

    /// <summary>
    /// Declared as object[], so each element comes back as an untyped Newtonsoft token or primitive
    /// rather than a typed recording class.
    /// </summary>
    [JsonProperty("media_recordings")]
    public object[] MediaRecordings { get; set; } = default!;

    [JsonProperty("media_server")]
    public string MediaServer { get; set; } = default!;

    [JsonProperty("call_priority")]
    public string CallPriority { get; set; } = default!;

    [JsonProperty("interaction_id")]
    public string InteractionId { get; set; } = default!;
}
