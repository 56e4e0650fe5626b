/*
 * Connects the device to a telephony server through a REST client and a WebSocket client, and
 * turns the server's data into peers, call history and live calls. The connection state lives in
 * one AsyncLocked ContextInfo. The three features only read it under its reader lock, while login
 * and teardown replace it under the update lock. KeepAliveProc runs ClientLogin, which builds a
 * new context only when none is stored. WebSocket events then flow into
 * TelephonyFeature.ProcessCallEvent, which updates CallHub. On failure or unload, ChangeContext
 * disposes the context and stores null, so the next keep-alive logs in again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Device.T2600Hz.Client;
using Device.T2600Hz.Client.DTO;
using Device.T2600Hz.Client.WsDTO;
using Newtonsoft.Json;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Contacts;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.Extensions;
using UC.Common.Graphics;
using UC.Common.Logging;
using UC.Common.Misc;
using UC.Common.Networking;

namespace Device.T2600Hz;

[DeviceDescription(nameof(Device.T2600Hz), DeviceType = DeviceType.T2600Hz)]
public class T2600HzDevice : DeviceBase
{
	#region nested types

	/// <summary>
	/// Bundles everything one login produced: both clients, the logged-in user and the telephony
	/// reference appended to every peer id. ClientLogin creates it and ChangeContext disposes it.
	/// </summary>
	private class ContextInfo : IDisposable
	{
		public T2600HzClient Client { get; }
		public T2600HzWsClient WsClient { get; }
		public UserDto User { get; }
		public string TelephonyRefBytesB64 { get; }

		public ContextInfo(T2600HzClient client, T2600HzWsClient wsClient, UserDto user, string telephonyRefBytesB64)
		{
			Client = client;
			WsClient = wsClient;
			User = user;
			TelephonyRefBytesB64 = telephonyRefBytesB64;
		}

		/// <summary>
		/// Falls back to a completed task when there is no WebSocket client, so callers can await
		/// the result unconditionally.
		/// </summary>
		public Task Disconnect()
		{
			return WsClient?.Disconnect() ?? Task.CompletedTask;
		}

		public void Dispose()
		{
			Client?.Dispose();
			WsClient?.Dispose();
		}
	}

	private class PeerFeature : PeerFeature<T2600HzDevice>
	{
		public PeerFeature(T2600HzDevice device)
			: base(device)
		{
		}

		/// <summary>
		/// Peer monitoring is not supported: every request reports Invalid, and unmonitoring does
		/// nothing.
		/// </summary>
		protected override Task<MonitorResult> InnerMonitorPeer(Peer peer)
		{
			return Task.FromResult(MonitorResult.Invalid);
		}

		protected override Task InnerUnmonitorPeer(Peer peer)
		{
			return Task.CompletedTask;
		}

		public override Task<Peer[]> FetchPeers()
		{
			// Runs under the context reader lock, so it works with whatever login is current and
			// fails if none is stored.
			return Device.Context.ReaderLockForResult(FetchPeers);

			async Task<Peer[]> FetchPeers(ContextInfo context)
			{
				return (await context.Client.GetUsers())
					.Users.ToEnumerableWithNullCheck()
					.Select(u =>
					{
						var tel = u.CallerId?.Internal.Number;

						// The peer id is the presence id, Dict.At, then the telephony reference.
						// For presence id "1001" and reference "abc" that is "1001" + Dict.At +
						// "abc", which FetchPeerProfile later cuts back at the last Dict.At.
						return new Peer(
							this,
							$"{u.PresenceId}{Dict.At}{context.TelephonyRefBytesB64}",
							Device.CreateContact(new ContactInfo(u.PresenceId, $"{u.FirstName}{Dict.Space}{u.LastName}")),
							null,
							u.Email,
							false,
							null
						);
					}).ToArray();
			}
		}

		public override Task<PeerProfile> FetchMyProfile()
		{
			// A null id selects the logged-in user's own photo through context.User.Id.
			return FetchPeerProfile((string)null);
		}

		public override Task<PeerProfile> FetchPeerProfile(Peer peer)
		{
			return FetchPeerProfile(peer.Id);
		}

		private async Task<PeerProfile> FetchPeerProfile(string id)
		{
			// A peer id is the user's presence id, '@' and the telephony reference: the photo is the
			// one of the user with that presence id.
			var presenceId = id?.Substring(0, id.LastIndexOf(Dict.At));

			// For another peer the user list is fetched again and the first user with a matching
			// presence id supplies the photo id; First throws when no user matches.
			var result = await Device.Context.ReaderLockForResult(async (context) => await context.Client.GetPhoto(presenceId == null
				? context.User.Id
				: (await context.Client.GetUsers()).Users.First(u => u.PresenceId == presenceId).Id));
			// A missing photo yields no profile at all rather than a profile with an empty photo.
			if (result == null) return null;

			return new PeerProfile
			{
				Photo = result,
			};
		}
	}

	private class CallHistoryFeature : CallHistoryFeature<T2600HzDevice>
	{
		public CallHistoryFeature(T2600HzDevice device)
			: base(device)
		{
		}


		public override Task<CallHistoryItem[]> FetchCallHistory()
		{
			return Device.Context.ReaderLockForResult(FetchCallHistory);

			async Task<CallHistoryItem[]> FetchCallHistory(ContextInfo context)
			{
				// Only the logged-in user's CDRs are requested, and each one is mapped by
				// ProcessCallHistoryEntry.
				return (await context.Client.GetCdrs(context.User.Id)).Cdrs
					.Select(ProcessCallHistoryEntry).ToArray();
			}
		}

		private CallHistoryItem ProcessCallHistoryEntry(CdrDto e)
		{
			var callerIdName = e.CallerIdName;
			// The caller name is blanked when it is Dict.Unknown or merely repeats the end of the
			// number. For example, number "+4930123" with name "30123" ends up with an empty name,
			// so the number is not shown twice.
			if (e.CallerIdName == Dict.Unknown || e.CallerIdNumber.EndsWith(callerIdName ?? Dict.Empty)) callerIdName = Dict.Empty;

			
			return new CallHistoryItem(e.Id)
			{
				Direction = e.Direction?.Equals("inbound", StringComparison.OrdinalIgnoreCase) == true ? CallDirection.Incoming : CallDirection.Outgoing,
				StartTimeUtc = e.Iso8601_Combined,

				CallerContact = Device.CreateContact(new(e.CallerIdNumber, callerIdName)),
				CalledContact = Device.CreateContact(new(e.CalleeIdNumber, e.CalleeIdName)),

				Duration = TimeSpan.FromSeconds(e.DurationSeconds),
				IsAnswered = e.BillingSeconds > 0,
				IsExternal = true
			};
		}
	}

	private class TelephonyFeature : TelephonyFeature<T2600HzDevice>
	{
		/// <summary>
		/// Maps event names case-insensitively. Early media already counts as Connected, and both
		/// transfer roles end the call for this user. Names not listed fall back to Idle in
		/// ProcessCallEvent and are dropped.
		/// </summary>
		private static readonly Dictionary<string, CallState> CallStateMapping = new(StringComparer.OrdinalIgnoreCase)
		{
			{ Dict.Event_trying, CallState.Trying },
			{ Dict.Event_early, CallState.Connected },
			{ Dict.Event_destroy, CallState.End },
			{ Dict.Event_ringing, CallState.Ringing },
			{ Dict.Event_accepted, CallState.Connected },
			{ Dict.Event_connected, CallState.Connected },
			{ Dict.Event_hangup, CallState.End },
			{ Dict.Event_transferee, CallState.End },
			{ Dict.Event_transferor, CallState.End }
		};

		public TelephonyFeature(T2600HzDevice device)
			: base(device)
		{
		}

		public override Call CreateCall(CallUpdateInfo info)
		{
			return new T2600HzCall(this, info);
		}

		protected override Task<Call> InnerMakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint,
			string origin = null)
		{
			return Device.Context.ReaderLockForResult(MakeCall);

			async Task<Call> MakeCall(ContextInfo context)
			{
				// Only asks the server to originate the call from the dialing endpoint. No Call
				// object is built here, which is why null is returned; calls reach CallHub only
				// through ProcessCallEvent.
				await context.Client.MakeCall(dialingEndpoint.Id, destination.DialString);

				return null;
			}
		}

		public override Task Hangup(Call call)
		{
			return Device.Context.ReaderLock(Hangup);

			async Task Hangup(ContextInfo context)
			{
				// Uses the value of the first connection id stored on the call, which is a leg's
				// call id from the event Data.
				var connectionId = ((T2600HzCall)call).ConnectionIds.FirstOrDefault().Value;

				await context.Client.Hangup(connectionId);
			}
		}

		public override Task TransferBlind(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint)
		{
			return Device.Context.ReaderLock(TransferBlind);

			async Task TransferBlind(ContextInfo context)
			{
				// The channel endpoint takes a leg's call id, the first stored one as in Hangup, not the
				// interaction id that HostId holds.
				await context.Client.TransferBlind(((T2600HzCall)call).ConnectionIds.FirstOrDefault().Value, destination.DialString);
			}
		}

		#region WebSocket event handling

		internal void ProcessCallEvent(CallEventDto callEvent, UserDto user)
		{
			// Events without an owner are dropped before anything else is read from
			// CustomChannelVars.
			if (callEvent == null || callEvent.CustomChannelVars.OwnerId == null) return;

			// Calls are keyed by the interaction id so that several legs share one Call. Each leg
			// is tracked by its aor together with its own call id.
			var callEventCallId = callEvent.CustomChannelVars.CallInteractionId.ToString();
			var connectionId = callEvent.CallId.ToString();
			var callState = CallStateMapping.GetValueOrDefault(callEvent.EventName, CallState.Idle);

			// The aor comes from the SIP header when present, otherwise from the last
			// '/'-separated segment of the channel name. Then only the part SplitLeft gives for
			// Dict.At is kept, with an "agent:" prefix removed.
			var aor = callEvent.CustomSipHeaders?.XKazooAor ?? Dict.Empty;
			if (aor.IsNullOrEmpty()) aor = callEvent.ChannelName.Split('/').Last();
			aor = aor.SplitLeft(Dict.At).StripPrefix("agent:", StringComparison.OrdinalIgnoreCase);

			// Only events owned by the logged-in user affect calls, since the subscriptions cover
			// the whole realm.
			if (callEvent.CustomChannelVars.OwnerId != user.Id) return; // ignore if owner does not match

			if (callState == CallState.Idle) return; // ignore empty events

			// An end event removes just this leg's endpoint. The whole call is removed only when
			// no aor is left, so one leg hanging up keeps the others alive.
			if (callState == CallState.End)
			{
				var call = (T2600HzCall)CallHub.GetCallById(callEventCallId);
				// A later end event (destroy after hangup) finds the call already removed.
				if (call == null) return;

				call.ConnectionIds.Remove(aor);
				CallHub.UpdateCall(new CallUpdateInfo(call.HostId, call.CallState) { EndpointRemove = aor });

				if (!call.Aors.Any()) CallHub.RemoveCallByHostId(call.HostId);

				return;
			}

			// true means outgoing: anything but "inbound", null included.
			var direction = callEvent.CallDirection != "inbound";
			var callerIdNumber = callEvent.CallerIdNumber;
			var callerIdName = callEvent.CallerIdName;
			var calledIdNumber = callEvent.OtherLegDestinationNumber;
			var calledIdName = Dict.Empty;

			// The called number prefers the other leg's destination, then the callee number, then
			// the destination number.
			if (calledIdNumber.IsNullOrEmpty()) calledIdNumber = callEvent.CalleeIdNumber ?? callEvent.DestinationNumber;

			// When the caller name equals Dict.HostID, the parties are swapped and the call is
			// treated as incoming.
			if (callerIdName == Dict.HostID)
			{
				callerIdNumber = callEvent.CalleeIdNumber;
				callerIdName = callEvent.CalleeIdName;
				calledIdNumber = callEvent.CallerIdNumber;
				calledIdName = Dict.Empty;
				direction = false;
			}

			// remove bullshit
			if (callerIdNumber == Dict.Undefined) callerIdNumber = Dict.Empty;
			if (calledIdNumber == Dict.Undefined) calledIdNumber = Dict.Empty;
			// Same blanking rule as in the call history: unknown names, or names that repeat the
			// end of the number, are cleared.
			if (callerIdName == Dict.Unknown || callerIdNumber.EndsWith(callerIdName ?? Dict.Empty)) callerIdName = Dict.Empty;
			if (calledIdName == Dict.Unknown || calledIdNumber.EndsWith(calledIdName)) calledIdName = Dict.Empty;

			var callerContact = Device.CreateContact(new(callerIdNumber, callerIdName));
			var calledContact = Device.CreateContact(new(calledIdNumber, calledIdName));
			// An incoming call in Trying is reported as Alerting so it shows as ringing for the
			// user.
			if (callState == CallState.Trying && !direction) callState = CallState.Alerting;

			// Data carries the aor and the leg's call id, which T2600HzCall keeps for later Hangup
			// and TransferBlind.
			CallHub.UpdateCall(new CallUpdateInfo(callEventCallId, callState)
			{
				Direction = direction ? CallDirection.Outgoing : CallDirection.Incoming,
				Called = calledContact,
				Caller = callerContact,
				EndpointAdd = aor,
				Data = new T2600HzCall.StateObject { Aor = aor, ConnectionId = connectionId }
			});
		}

		#endregion WebSocket event handling
	}

	#endregion nested types

	private readonly TelephonyFeature _telephonyFeature;
	private readonly CallHistoryFeature _callHistoryFeature;
	private readonly PeerFeature _peerFeature;

	/// <summary>
	/// The single slot for the current ContextInfo: features read it with reader locks, while
	/// ClientLogin and ChangeContext replace it with UpdateObject.
	/// </summary>
	private AsyncLocked<ContextInfo> Context => _context;

	private readonly AsyncLocked<ContextInfo> _context = new();


	public T2600HzDevice()
		: base(DeviceType.T2600Hz)
	{
		_telephonyFeature = new TelephonyFeature(this);
		_callHistoryFeature = new CallHistoryFeature(this);
		_peerFeature = new PeerFeature(this);
	}


	/// <summary>
	/// Feature types not listed here are unsupported and return null.
	/// </summary>
	public override IFeature GetFeature(FeatureType type)
	{
		return type switch
		{
			FeatureType.Telephony => _telephonyFeature,
			FeatureType.CallHistory => _callHistoryFeature,
			FeatureType.Peer => _peerFeature,
			_ => null
		};
	}

	/// <summary>
	/// Loading does no work; the connection is built by the first KeepAliveProc.
	/// </summary>
	protected override Task<object> InnerLoad(DeviceLoadInfo cfg)
	{
		return Task.FromResult<object>(null);
	}

	protected override async Task InnerUnload(bool reset)
	{
		await ChangeContext(HookState.Deleted);
	}

	/// <summary>
	/// ClientLogin returns true only when it built a new context, so ready state is set once per
	/// login. On any error the context is torn down, marked Failed, and the exception rethrown.
	/// </summary>
	protected override async Task KeepAliveProc(KeepAliveState arg)
	{
		try
		{
			var success = await CheckServerAndLoad();
			if (success) ReadyState(true);
		}
		catch
		{
			await ChangeContext(HookState.Failed);
			throw;
		}
	}

	#region helpers

	/// <summary>
	/// Disconnects and disposes the stored context under the update lock and stores null, so the
	/// next keep-alive logs in again. Errors while disconnecting are only logged as warnings and do
	/// not stop the reset.
	/// </summary>
	private async Task ChangeContext(HookState hookState)
	{
		await Context.UpdateObject(async info =>
		{
			using (info)
			{
				try
				{
					await (info?.Disconnect() ?? Task.CompletedTask);
					info?.Dispose();
				}
				catch (Exception ex)
				{
					Logger.Exception(ex, Dict.Warning, nameof(ClientLogin), 422);
				}
			}

			return null;
		});

		ReadyState(false, hookState);
	}

	private Task<bool> CheckServerAndLoad()
	{
		return Context.UpdateObjectForResult<bool>(ClientLogin, null);
	}

	private HttpMessageHandler GetHttpMessageHandler(HttpClientHandler handler)
	{
		// Every HTTP request is logged as output and every response as input. WebSocket messages
		// use the input direction as well.
		return new HttpClientLoggingHandler2(handler, BeforeRequest, AfterResponse);
	}

	private void BeforeRequest(string message)
	{
		DataLogger.Log(DeviceType.ToString(), DataDirection.Output, message);
	}

	private void AfterResponse(string message)
	{
		DataLogger.Log(DeviceType.ToString(), DataDirection.Input, message);
	}

	private void LogWebSocketMessage(string message)
	{
		DataLogger.Log(DeviceType.ToString(), DataDirection.Input, message);
	}

	private async Task<Tuple<bool, ContextInfo>> ClientLogin(ContextInfo info)
	{
		// An existing context is kept as it is and reported as false, so repeated keep-alives do
		// not log in again.
		if (info != null)
		{
			return new Tuple<bool, ContextInfo>(false, info);
		}

		T2600HzClient client = null;
		T2600HzWsClient wsClient = null;

		var token = LoadInfo.AccessToken.Value;
		var realm = LoadInfo.Domain;
		var username = LoadInfo.Username;
		var host = LoadInfo.Host;
		UserDto user = null;

		try
		{
			client = new(token, realm, host, HttpClientFactory.Default.CreateHttpClient(GetHttpMessageHandler));
			// The user is looked up before the WebSocket handler is created, because the handler
			// captures it for the owner check.
			var result = await client.GetUser(username);
			user = result.User;

			var baseUrl = Branding.Login.WebsocketServer.Value;
			wsClient = new T2600HzWsClient(baseUrl, LogWebSocketMessage);

			// Plain WsResponse messages are ignored; only EventDto call events go on to the
			// telephony feature.
			wsClient.MessageHandler = (e) =>
			{
				switch (e)
				{
					case WsResponse: break;
					case EventDto evt:
						_telephonyFeature.ProcessCallEvent(evt.CallEvent, user);
						break;
				}
			};

			// The handler is assigned before Connect and before the nine subscriptions are made.
			await wsClient.Connect();

			await wsClient.Subscribe(token, realm, Dict.Call_event);
			await wsClient.Subscribe(token, realm, Dict.Channel_edr);
			await wsClient.Subscribe(token, realm, Dict.Route);
			await wsClient.Subscribe(token, realm, Dict.Channel_update);
			await wsClient.Subscribe(token, realm, Dict.Channel_created);
			await wsClient.Subscribe(token, realm, Dict.Channel_connected);
			await wsClient.Subscribe(token, realm, Dict.Channel_disconnected);
			await wsClient.Subscribe(token, realm, Dict.Channel_destroyed);
			await wsClient.Subscribe(token, realm, Dict.Channel_bridged);
		}
		catch (Exception ex)
		{
			// Partly built clients are disposed before rethrowing, and KeepAliveProc then resets
			// the context.
			Logger.Exception(ex, Dict.Error, nameof(ClientLogin), 500);

			client?.Dispose();
			wsClient?.Dispose();

			throw;
		}

		// The owner contacts are set only after the server and WebSocket setup succeeded.
		OwnerContactInt = CreateContact(new ContactInfo
		{
			Tel = LoadInfo.InternalTel,
			DisplayName = LoadInfo.OwnerName,
			InternalInfo = new ContactInfo.InternalContactInfo
			{
				Department = LoadInfo.Department,
				Email = LoadInfo.Email,
			}
		});

		OwnerContactExt = CreateContact(new ContactInfo(LoadInfo.ExternalTel, LoadInfo.OwnerName));

		// The telephony reference from CustomData becomes the suffix of every peer id.
		var telephonyRef = LoadInfo.CustomData[Dict.TelephonyRef];

		var newInfo = new ContextInfo(
			client,
			wsClient,
			user,
			telephonyRef
		);

		return new Tuple<bool, ContextInfo>(true, newInfo);
	}

	#endregion helpers
}
