// Stand-in for the host client's SDK (UC.Common): calls, the call hub and the device features.
// The host program that loads the plug-in can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UC.Common.Contacts;
using UC.Common.Device.Features;

namespace UC.Common.Device
{
    public enum CallState
    {
        Idle,
        Trying,
        Alerting,
        Ringing,
        Connected,
        End
    }

    [Flags]
    public enum CallAction
    {
        None = 0,
        Hangup = 1,
        TransferBlind = 2,
        TransferAndHold = 4,
        CallDigit = 8,
        CallDigits = 16,
        SendDtmf = 32,
        ToggleMute = 64,
        ToggleMuteAudioIn = 128,
        JoinEcosystem = 256,
        LeaveEcosystem = 512
    }

    public enum UpdateResult
    {
        Unchanged,
        Changed
    }

    /// <summary>
    /// A change to a call, keyed by its host id; an unset member leaves the call's as it is.
    /// </summary>
    public class CallUpdateInfo
    {
        public string HostId { get; }
        public CallState State { get; }
        public CallDirection? Direction { get; set; }
        public Contact Caller { get; set; }
        public Contact Called { get; set; }
        public string EndpointAdd { get; set; }
        public string EndpointRemove { get; set; }
        public object Data { get; set; }

        public CallUpdateInfo(string hostId, CallState state)
        {
            HostId = hostId;
            State = state;
        }
    }

    public class Call
    {
        private readonly HashSet<string> _aors = new();

        public ITelephonyFeature Parent { get; }
        public string HostId { get; }
        public CallState CallState { get; private set; }
        public CallDirection Direction { get; private set; }
        public Contact Caller { get; private set; }
        public Contact Called { get; private set; }
        public IReadOnlyCollection<string> Aors => _aors;

        protected Call(ITelephonyFeature parent, CallUpdateInfo info)
        {
            Parent = parent;
            HostId = info.HostId;
        }

        /// <summary>
        /// A live call may be hung up or transferred and take digits and mute; an ended one
        /// allows nothing.
        /// </summary>
        public virtual CallAction Actions => CallState == CallState.End
            ? CallAction.None
            : Enum.GetValues<CallAction>().Aggregate(CallAction.None, (all, action) => all | action);

        public virtual UpdateResult Update(CallUpdateInfo info)
        {
            var before = (CallState, Direction, Caller, Called, _aors.Count);
            CallState = info.State;
            Direction = info.Direction ?? Direction;
            Caller = info.Caller ?? Caller;
            Called = info.Called ?? Called;
            if (info.EndpointAdd != null) _aors.Add(info.EndpointAdd);
            if (info.EndpointRemove != null) _aors.Remove(info.EndpointRemove);
            return before == (CallState, Direction, Caller, Called, _aors.Count) ? UpdateResult.Unchanged : UpdateResult.Changed;
        }
    }
}

namespace UC.Common.Device.Features
{
    public interface ITelephonyFeature : IFeature
    {
        CallHub CallHub { get; }
        Call CreateCall(CallUpdateInfo info);
    }

    /// <summary>
    /// The calls a telephony feature has, by host id.
    /// </summary>
    public class CallHub
    {
        private readonly ITelephonyFeature _feature;
        private readonly Dictionary<string, Call> _calls = new();

        public CallHub(ITelephonyFeature feature) => _feature = feature;

        public Call[] Calls
        {
            get { lock (_calls) return _calls.Values.ToArray(); }
        }

        public Call GetCallById(string hostId)
        {
            lock (_calls) return _calls.GetValueOrDefault(hostId);
        }

        /// <summary>
        /// Updates the call of the info's host id, creating it through the feature first where
        /// there is none.
        /// </summary>
        public UpdateResult UpdateCall(CallUpdateInfo info)
        {
            lock (_calls)
            {
                if (!_calls.TryGetValue(info.HostId, out var call))
                    _calls.Add(info.HostId, call = _feature.CreateCall(info));
                return call.Update(info);
            }
        }

        public void RemoveCallByHostId(string hostId)
        {
            lock (_calls) _calls.Remove(hostId);
        }
    }

    public abstract class TelephonyFeature<TDevice> : ITelephonyFeature where TDevice : DeviceBase
    {
        public TDevice Device { get; }
        public CallHub CallHub { get; }

        protected TelephonyFeature(TDevice device)
        {
            Device = device;
            CallHub = new CallHub(this);
        }

        public abstract Call CreateCall(CallUpdateInfo info);

        public Task<Call> MakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint) =>
            InnerMakeCallAsync(destination, dialingEndpoint);

        protected abstract Task<Call> InnerMakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint, string origin = null);

        public abstract Task Hangup(Call call);

        public abstract Task TransferBlind(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint);
    }

    public abstract class CallHistoryFeature<TDevice> : IFeature where TDevice : DeviceBase
    {
        public TDevice Device { get; }

        protected CallHistoryFeature(TDevice device) => Device = device;

        public abstract Task<CallHistoryItem[]> FetchCallHistory();
    }

    public abstract class PeerFeature<TDevice> : IFeature where TDevice : DeviceBase
    {
        public TDevice Device { get; }

        protected PeerFeature(TDevice device) => Device = device;

        protected abstract Task<MonitorResult> InnerMonitorPeer(Peer peer);

        protected abstract Task InnerUnmonitorPeer(Peer peer);

        public abstract Task<Peer[]> FetchPeers();

        public abstract Task<PeerProfile> FetchMyProfile();

        public abstract Task<PeerProfile> FetchPeerProfile(Peer peer);
    }
}
