/*
 * Runs sign-in, profile and device start-up checks against the shared platform fixture, which all
 * tests in the collection reuse. Two tests change global branding values and put them back in
 * finally blocks. They can do this because the assembly turns off test parallelization, so no
 * other test sees the changed values. Subscriber counts are compared with a baseline taken at the
 * start, because the platform keeps counting across tests.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UC.Common.Branding;
using UC.Common.Device;
using Xunit;

namespace Device.T2600Hz.Tests;

[Collection(nameof(PlatformFixture))]
public class StartTests(PlatformFixture fixture)
{
    [Fact]
    public async Task SignInReturnsTokenAndIdsAndRefusesWrongPassword()
    {
        // The fixture builds the password from the username, so this signs in with "ann-pw".
        var credentials = await fixture.SignIn("ann");
        Assert.False(string.IsNullOrEmpty(credentials.AccessToken.Value));
        // The account and user ids come back in CustomData under the preference keys, not as
        // separate properties.
        Assert.Equal("acc-t", credentials.CustomData[Const.PrefIdAccountId]);
        Assert.Equal("u-ann", credentials.CustomData[Const.PrefUserId]);

        // A wrong password must fail as an HttpRequestException carrying 401, not as credentials
        // with an empty token.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => new T2600HzProvider().ProvideCredentials(
            new() { AccountName = "test", Username = "ann", Password = "wrong" }, null, false));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task UserProfileCarriesNameNumberAndEmail()
    {
        var profile = await new T2600HzProvider().GetUserProfile(await fixture.SignIn("ann"));

        Assert.Equal(("u-ann", "Ann Ash", "201", "ann@t.example"), (profile.UserId, profile.Name, profile.InternalTel, profile.Email));
    }

    [Fact]
    public async Task DeviceProfilesPutRegistrarFirstAndTakeTheSipHostFromBrandingOrServer()
    {
        var credentials = await fixture.SignIn("ann");
        var profiles = await new T2600HzProvider().GetDeviceProfiles(credentials);

        // The order is part of the contract, because StartDevice takes the registrar from index 0.
        Assert.Equal([DeviceClass.Registrar, DeviceClass.Softphone, DeviceClass.Mobile], profiles.Select(p => p.DeviceClass));
        Assert.Equal("d-ann-desk", Assert.Single(profiles[0].DialingEndpoints).Id);
        Assert.Equal(DeviceClass.DeskPhone, profiles[0].DialingEndpoints[0].DeviceClass);
        var softphone = profiles[1];
        // With no branding host set, the softphone gets the server's SIP host and port, here
        // loopback and 5060.
        Assert.Equal(("ann_soft", "soft-secret", "127.0.0.1", 5060), (softphone.Username, softphone.Password, softphone.Server, softphone.Port));

        // A branding value in host:port form overrides the server. For example,
        // "sip.t.example:5070" is split into Server "sip.t.example" and Port 5070. The value is
        // removed in finally so later tests see the default again.
        Branding.Current.Values[Const.PrefCredsAsteriskHost] = "sip.t.example:5070";
        try
        {
            softphone = (await new T2600HzProvider().GetDeviceProfiles(credentials))[1];
        }
        finally
        {
            Branding.Current.Values.Remove(Const.PrefCredsAsteriskHost);
        }
        Assert.Equal(("sip.t.example", 5070), (softphone.Server, softphone.Port));
    }

    [Fact]
    public async Task DeviceStartsReadyAndStopsDeleted()
    {
        string[] bindings = [Dict.Call_event, Dict.Channel_edr, Dict.Route, Dict.Channel_update, Dict.Channel_created,
            Dict.Channel_connected, Dict.Channel_disconnected, Dict.Channel_destroyed, Dict.Channel_bridged];
        // Taking a baseline lets the check ignore subscriptions already held on the account.
        var before = fixture.Platform.Subscribers("acc-t", Dict.Call_event);

        var device = await fixture.StartDevice("ann");
        Assert.True(device.IsReady);
        Assert.Equal(HookState.Ready, device.HookState);
        // Each of the nine bindings must gain exactly one subscriber from this device.
        Assert.All(bindings, b => Assert.Equal(before + 1, fixture.Platform.Subscribers("acc-t", b)));

        await device.Unload();
        Assert.False(device.IsReady);
        Assert.Equal(HookState.Deleted, device.HookState);
        // The platform drops subscriptions after Unload returns, so the test polls until the count
        // is back at the baseline.
        await PlatformFixture.Eventually(() => fixture.Platform.Subscribers("acc-t", Dict.Call_event) == before);
    }

    [Fact]
    public async Task StartAgainstDownServerFailsAndNextKeepAliveSignsInAgain()
    {
        // Nothing listens on loopback port 1, so the websocket connect fails. The real address is
        // restored before the asserts, so the later KeepAlive reaches the live server.
        Branding.Login.WebsocketServer.Value = "ws://127.0.0.1:1";
        T2600HzDevice device;
        try
        {
            device = await fixture.StartDevice("ann");
        }
        finally
        {
            Branding.Login.WebsocketServer.Value = fixture.WebsocketServer;
        }
        Assert.False(device.IsReady);
        Assert.Equal(HookState.Failed, device.HookState);

        // KeepAlive on a failed device signs in again and brings it to ready.
        await device.KeepAlive();
        Assert.True(device.IsReady);
        await device.Unload();
    }
}
