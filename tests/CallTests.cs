/*
 * Feeds three updates of one call straight into the hub of a device that is never loaded, checking
 * how T2600HzCall merges legs that repeat or add an address.
 */
using Device.T2600Hz;
using UC.Common.Device;
using UC.Common.Device.Features;
using Xunit;

namespace Device.T2600Hz.Tests;

public class CallTests
{
    [Fact]
    public void CallKeepsFirstConnectionIdOfEachAddressAndClearsUnsupportedActions()
    {
        var hub = ((ITelephonyFeature)new T2600HzDevice().GetFeature(FeatureType.Telephony)).CallHub;

        CallUpdateInfo Leg(CallState state, string aor, string connectionId) => new("call-1", state)
        {
            EndpointAdd = aor,
            Data = new T2600HzCall.StateObject { Aor = aor, ConnectionId = connectionId }
        };
        hub.UpdateCall(Leg(CallState.Trying, "101", "leg-a"));
        hub.UpdateCall(Leg(CallState.Connected, "101", "leg-b"));
        hub.UpdateCall(Leg(CallState.Connected, "102", "leg-c"));

        var call = Assert.IsType<T2600HzCall>(hub.GetCallById("call-1"));
        // leg-b repeats address 101, so 101 keeps leg-a, and the current state keeps the first
        // leg's id.
        Assert.Equal("leg-a", call.ConnectionIds["101"]);
        Assert.Equal("leg-c", call.ConnectionIds["102"]);
        Assert.Equal("leg-a", call.CurrentState.ConnectionId);
        // The stub base class grants every flag to a live call, so this checks that the set is cut
        // down to these two.
        Assert.Equal(CallAction.Hangup | CallAction.TransferBlind, call.Actions);
    }
}
