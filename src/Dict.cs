/*
 * Every member is a compile-time constant, so assemblies that use these values build them in, and
 * a changed value reaches them only when they are rebuilt. The strings must match the platform's
 * wire text exactly, since the tests count platform subscribers by one of these names.
 */
namespace Device.T2600Hz;

/// <summary>
/// Separators, placeholder values, socket bindings and event names of the live call feed.
/// </summary>
public static class Dict
{
	public const string At = "@";
	public const string Space = " ";
	public const string Empty = "";
	public const string Unknown = "unknown";
	public const string Undefined = "undefined";
	public const string HostID = "HostID";
	public const string Warning = "Warning";
	public const string Error = "Error";

	/// <summary>
	/// Key under which the host puts the telephony reference into LoadInfo.CustomData.
	/// </summary>
	public const string TelephonyRef = "TelephonyRef";

	/// <summary>
	/// The tests count platform subscribers by Channel_bridged after the device's keep-alive, so
	/// that binding is one the device subscribes to.
	/// </summary>
	public const string Call_event = "call_event";
	public const string Channel_edr = "channel_edr";
	public const string Route = "route";
	public const string Channel_update = "channel_update";
	public const string Channel_created = "channel_created";
	public const string Channel_connected = "channel_connected";
	public const string Channel_disconnected = "channel_disconnected";
	public const string Channel_destroyed = "channel_destroyed";
	public const string Channel_bridged = "channel_bridged";

	/// <summary>
	/// These event values carry no channel_ prefix, unlike the binding names above.
	/// </summary>
	public const string Event_trying = "trying";
	public const string Event_early = "early";
	public const string Event_destroy = "destroy";
	public const string Event_ringing = "ringing";
	public const string Event_accepted = "accepted";
	public const string Event_connected = "connected";
	public const string Event_hangup = "hangup";
	public const string Event_transferee = "transferee";
	public const string Event_transferor = "transferor";
}
