/*
 * Publishes hand-built call events for account acc-t through the shared platform fixture to a
 * device loaded for ann, then reads the resulting calls from its call hub. Each test builds its
 * events with Event and sends them in one Push. Push appends a marker call and waits for it, so
 * that every earlier event has been handled, and the test then asserts on the hub after the device
 * is unloaded. The tests cover which events are dropped, how party names and numbers are blanked
 * or swapped, and how a call's addresses follow its legs.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UC.Common.Device;
using UC.Common.Device.Features;
using Xunit;

namespace Device.T2600Hz.Tests;

/// <summary>
/// Events pushed by the platform stand-in to the device's socket, as the platform would send them.
/// </summary>
[Collection(nameof(PlatformFixture))]
public class CallEventTests(PlatformFixture fixture)
{
    /// <summary>
    /// The leg goes into call_id and the channel name, while the call goes into
    /// call_interaction_id, which is what the tests later look up as the hub's host id. Unless a
    /// test overwrites them, the direction is outbound, the caller is 201 Ann Ash and the callee is
    /// 299 Zed.
    /// </summary>
    private static JsonObject Event(string name, string call, string leg, string owner = "u-ann") => new()
    {
        ["event_name"] = name,
        ["call_id"] = leg,
        ["call_direction"] = "outbound",
        ["caller_id_number"] = "201",
        ["caller_id_name"] = "Ann Ash",
        ["callee_id_number"] = "299",
        ["callee_id_name"] = "Zed",
        ["channel_name"] = $"sofia/sipinterface_1/{leg}@t.example",
        ["custom_channel_vars"] = new JsonObject { ["owner_id"] = owner, ["account_id"] = "acc-t", ["call_interaction_id"] = call }
    };

    /// <summary>
    /// Each push loads a fresh device for ann, so calls from one test never reach another test's
    /// hub.
    /// </summary>
    private async Task<CallHub> Push(params JsonObject[] events)
    {
        var device = await fixture.StartDevice("ann");
        var hub = ((ITelephonyFeature)device.GetFeature(FeatureType.Telephony)).CallHub;
        foreach (var e in events)
            await fixture.Platform.PublishCallEvent("acc-t", e);
        // Events arrive in order: once the last call is in the hub, every event before it was handled.
        await fixture.Platform.PublishCallEvent("acc-t", Event("connected", "last", "last-leg"));
        await PlatformFixture.Eventually(() => hub.GetCallById("last") != null);
        await device.Unload();
        return hub;
    }

    [Fact]
    public async Task EventsOfOtherOwnersAndUnmappedNamesAreDropped()
    {
        // A connected event owned by u-ben rather than u-ann, and an event named parked, are both
        // expected to leave no call behind.
        var hub = await Push(Event("connected", "other", "leg-1", owner: "u-ben"), Event("parked", "unmapped", "leg-2"));

        Assert.Null(hub.GetCallById("other"));
        Assert.Null(hub.GetCallById("unmapped"));
    }

    [Fact]
    public async Task NamesAndNumbersAreSwappedForHostIdAndBlanked()
    {
        // A caller name equal to Dict.HostID is expected to swap the two parties and turn the
        // outbound event into an incoming call, with trying mapped to Alerting; the party that
        // carried that name ends up as the called party with an empty name.
        var swapped = Event("trying", "swapped", "leg-1");
        swapped["caller_id_name"] = Dict.HostID;
        // Each of these is expected to come out as an empty string rather than the raw value or
        // null: Dict.Undefined numbers, a Dict.Unknown name, a name of 01, and a missing name.
        var blanked = Event("connected", "blanked", "leg-2");
        blanked["caller_id_number"] = Dict.Undefined;
        blanked["callee_id_number"] = Dict.Undefined;
        var unknown = Event("connected", "unknown", "leg-3");
        unknown["caller_id_name"] = Dict.Unknown;
        var repeated = Event("connected", "repeated", "leg-4");
        repeated["caller_id_name"] = "01";
        var nameless = Event("connected", "nameless", "leg-5");
        nameless.Remove("caller_id_name");

        var hub = await Push(swapped, blanked, unknown, repeated, nameless);

        var call = hub.GetCallById("swapped");
        Assert.Equal((CallDirection.Incoming, CallState.Alerting), (call.Direction, call.CallState));
        Assert.Equal(("299", "Zed", "201", ""), (call.Caller.Info.Tel, call.Caller.Info.DisplayName, call.Called.Info.Tel, call.Called.Info.DisplayName));
        Assert.Equal(("", ""), (hub.GetCallById("blanked").Caller.Info.Tel, hub.GetCallById("blanked").Called.Info.Tel));
        Assert.Equal("", hub.GetCallById("unknown").Caller.Info.DisplayName);
        Assert.Equal("", hub.GetCallById("repeated").Caller.Info.DisplayName);
        Assert.Equal("", hub.GetCallById("nameless").Caller.Info.DisplayName);
    }

    [Fact]
    public async Task AddressComesFromSipHeaderOrChannelNameAndCallStaysUntilItsLastLegEnds()
    {
        // The first leg's x_kazoo_aor header yields ann_soft, the part between Agent: and the @.
        // The second leg has no header, so its address comes from its channel name. Hanging up
        // leg-2 drops its address, but leg-1 keeps the call alive. A transferor event on the only
        // leg of ended removes that call.
        var header = Event("connected", "two-legs", "leg-1");
        header["custom_sip_headers"] = new JsonObject { ["x_kazoo_aor"] = "Agent:ann_soft@t.example" };

        var hub = await Push(header, Event("connected", "two-legs", "leg-2"), Event("hangup", "two-legs", "leg-2"),
            Event("connected", "ended", "leg-3"), Event("transferor", "ended", "leg-3"));

        var call = (T2600HzCall)hub.GetCallById("two-legs");
        Assert.Equal(["ann_soft"], call.Aors);
        Assert.Equal("leg-1", call.ConnectionIds["ann_soft"]);
        Assert.Null(hub.GetCallById("ended"));
    }
}
