/*
 * Places, transfers and ends calls between devices started through the fixture, then checks each
 * user's call hub. Hubs fill only from events the platform pushes after a request returns, so
 * every check polls with Eventually instead of asserting at once. Every test hangs up and unloads
 * its devices, so the next test starts with empty hubs and baseline subscriber counts.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UC.Common.Device;
using UC.Common.Device.Features;
using Xunit;

namespace Device.T2600Hz.Tests;

[Collection(nameof(PlatformFixture))]
public class TelephonyTests(PlatformFixture fixture)
{
    /// <summary>
    /// The cast fails with InvalidCastException if the device registers a different telephony
    /// feature type.
    /// </summary>
    private static TelephonyFeature<T2600HzDevice> Telephony(T2600HzDevice device) =>
        (TelephonyFeature<T2600HzDevice>)device.GetFeature(FeatureType.Telephony);

    private static Call[] Calls(T2600HzDevice device) => Telephony(device).CallHub.Calls;

    /// <summary>
    /// The endpoint id is fixed to ann's desk phone, so this helper only fits ann's device.
    /// </summary>
    private static Task Call(T2600HzDevice ann, string number) =>
        Telephony(ann).MakeCallAsync(new PreparedNumber(number), new DialingEndpoint("d-ann-desk"));

    [Fact]
    public async Task MakeCallShowsTheOutgoingCallThroughPushedEvents()
    {
        var ann = await fixture.StartDevice("ann");

        await Call(ann, "5550123");

        // MakeCallAsync returns before the pushed events arrive, so the test waits for the
        // Connected state first.
        await PlatformFixture.Eventually(() => Calls(ann).Any(c => c.CallState == CallState.Connected));
        var call = Assert.Single(Calls(ann));
        Assert.Equal((CallDirection.Outgoing, "201", "Ann Ash", "5550123"), (call.Direction, call.Caller.Info.Tel, call.Caller.Info.DisplayName, call.Called.Info.Tel));
        // The call's Aors hold the desk registration's username, not the endpoint id.
        Assert.Equal(["ann_desk"], call.Aors);
        await Telephony(ann).Hangup(call);
        await ann.Unload();
    }

    [Fact]
    public async Task LiveCallReachesTheCalledUsersHub()
    {
        var ann = await fixture.StartDevice("ann");
        var ben = await fixture.StartDevice("ben");

        // Dialing the internal number 202 reaches ben's device.
        await Call(ann, "202");

        await PlatformFixture.Eventually(() => Calls(ann).Length == 1 && Calls(ben).Any(c => c.CallState == CallState.Connected));
        var call = Assert.Single(Calls(ben));
        Assert.Equal((CallDirection.Incoming, "201", "202"), (call.Direction, call.Caller.Info.Tel, call.Called.Info.Tel));
        // Both hubs show the same platform call, linked by a shared HostId.
        Assert.Equal(Calls(ann).Single().HostId, call.HostId);
        await Telephony(ben).Hangup(call);
        await Task.WhenAll(ann.Unload(), ben.Unload());
    }

    [Fact]
    public async Task HangupEndsTheCallInEveryHub()
    {
        var ann = await fixture.StartDevice("ann");
        var ben = await fixture.StartDevice("ben");
        await Call(ann, "202");
        await PlatformFixture.Eventually(() => Calls(ann).Length == 1 && Calls(ben).Length == 1);

        // Only ann hangs up, so ben's hub must clear through pushed events alone.
        await Telephony(ann).Hangup(Calls(ann).Single());

        await PlatformFixture.Eventually(() => Calls(ann).Length + Calls(ben).Length == 0);
        await Task.WhenAll(ann.Unload(), ben.Unload());
    }

    [Fact]
    public async Task BlindTransferMovesTheCallToTheTarget()
    {
        var ann = await fixture.StartDevice("ann");
        var ben = await fixture.StartDevice("ben");
        var cy = await fixture.StartDevice("cy");
        await Call(ann, "202");
        await PlatformFixture.Eventually(() => Calls(ann).Length == 1 && Calls(ben).Length == 1);

        // No endpoint is given. After the transfer, cy's call must still show ann's number 201 as
        // the caller.
        await Telephony(ben).TransferBlind(Calls(ben).Single(), new PreparedNumber("203"), null);

        await PlatformFixture.Eventually(() => Calls(ann).Length + Calls(ben).Length == 0 && Calls(cy).Length == 1);
        Assert.Equal("201", Calls(cy).Single().Caller.Info.Tel);
        await Telephony(cy).Hangup(Calls(cy).Single());
        await Task.WhenAll(ann.Unload(), ben.Unload(), cy.Unload());
    }
}
