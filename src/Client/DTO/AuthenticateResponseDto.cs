/*
 * Typed shape of an authentication reply, read with Newtonsoft.Json. The root object carries
 * request metadata, the auth token, tokens and the account data. Nested classes mirror nested JSON
 * objects, reaching down to the voicemail transcription flags and the provisioner address.
 * JsonProperty binds each property to its snake_case JSON key, so renaming a C# property leaves
 * the wire format unchanged.
 */
using System;
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO;

/// <summary>
/// Reference-typed properties start null even though their types are non-nullable, because default!
/// only silences the compiler. A key missing from the reply leaves them null, so callers reading
/// Data or Tokens cannot assume they are present.
/// </summary>
public class AuthenticateResponseDto
{
    [JsonProperty("page_size")]
    public long PageSize { get; set; } = default!;

    [JsonProperty("version")]
    public string Version { get; set; } = default!;

    /// <summary>
    /// Bound to DateTimeOffset rather than string, so the serializer must be able to convert the
    /// JSON value into a date.
    /// </summary>
    [JsonProperty("timestamp")]
    public DateTimeOffset Timestamp { get; set; } = default!;

    [JsonProperty("node")]
    public string Node { get; set; } = default!;

    [JsonProperty("request_id")]
    public string RequestId { get; set; } = default!;

    [JsonProperty("tokens")]
    public TokensDto Tokens { get; set; } = default!;

    [JsonProperty("auth_token")]
    public string AuthToken { get; set; } = default!;

    [JsonProperty("data")]
    public AuthenticateResponseData Data { get; set; } = default!;

    [JsonProperty("revision")]
    public string Revision { get; set; } = default!;

    [JsonProperty("status")]
    public string Status { get; set; } = default!;
}

public class AuthenticateResponseData
{
    [JsonProperty("owner_id")]
    public string OwnerId { get; set; } = default!;

    [JsonProperty("account_id")]
    public string AccountId { get; set; } = default!;

    [JsonProperty("ui_config")]
    public UiConfig UiConfig { get; set; } = default!;

    [JsonProperty("capabilities")]
    public Capabilities Capabilities { get; set; } = default!;

    [JsonProperty("is_master_account")]
    public bool IsMasterAccount { get; set; } = default!;

    [JsonProperty("is_reseller")]
    public bool IsReseller { get; set; } = default!;

    [JsonProperty("reseller_id")]
    public string ResellerId { get; set; } = default!;

    [JsonProperty("cluster_id")]
    public string ClusterId { get; set; } = default!;

    [JsonProperty("account_name")]
    public string AccountName { get; set; } = default!;

    [JsonProperty("language")]
    public string Language { get; set; } = default!;

    /// <summary>
    /// Apps stays null, not an empty array, when the key is missing.
    /// </summary>
    [JsonProperty("apps")]
    public App[] Apps { get; set; } = default!;
}

public class Capabilities
{
    [JsonProperty("voicemail")]
    public Voicemail Voicemail { get; set; } = default!;
}

public class Voicemail
{
    [JsonProperty("transcription")]
    public Transcription Transcription { get; set; } = default!;
}

public class Transcription
{
    [JsonProperty("default")]
    public bool Default { get; set; } = default!;

    [JsonProperty("available")]
    public bool Available { get; set; } = default!;
}

public class UiConfig
{
    [JsonProperty("api")]
    public Api Api { get; set; } = default!;
}

public class Api
{
    [JsonProperty("provisioner")]
    public Provisioner Provisioner { get; set; } = default!;
}

public class Provisioner
{
    /// <summary>
    /// Bound to Uri, so the serializer turns the JSON string into a Uri object on read.
    /// </summary>
    [JsonProperty("url")]
    public Uri Url { get; set; } = default!;
}

public class App
{
    [JsonProperty("id")]
    public string Id { get; set; } = default!;

    [JsonProperty("name")]
    public string Name { get; set; } = default!;

    [JsonProperty("label")]
    public string Label { get; set; } = default!;

    /// <summary>
    /// NullValueHandling.Ignore skips a JSON null on read and leaves the key out on write when
    /// ApiUrl is null. It is the only property in this file declared nullable.
    /// </summary>
    [JsonProperty("api_url", NullValueHandling = NullValueHandling.Ignore)]
    public string? ApiUrl { get; set; }
}
