/*
 * Checks the peer list, profiles, call history and raw client data that the shared platform
 * fixture serves for ann and ben. Each device test reads through a feature and unloads before
 * asserting, while the client test signs in and queries the platform directly.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Device.T2600Hz.Client;
using UC.Common;
using UC.Common.Device;
using UC.Common.Device.Features;
using Xunit;

namespace Device.T2600Hz.Tests;

[Collection(nameof(PlatformFixture))]
public class DirectoryTests(PlatformFixture fixture)
{
    [Fact]
    public async Task PeersAreTheAccountsUsers()
    {
        var ann = await fixture.StartDevice("ann");
        var peers = await ((PeerFeature<T2600HzDevice>)ann.GetFeature(FeatureType.Peer)).FetchPeers();
        await ann.Unload();

        // Each peer id is a key followed by @ and the Base64 of the UTF-8 bytes of
        // Const.RegistrarId. For the second peer, the key is the email rather than a number.
        var reference = Convert.ToBase64String(Encoding.UTF8.GetBytes(Const.RegistrarId));
        Assert.Equal(["201@" + reference, "ben@t.example@" + reference, "203@" + reference], peers.Select(p => p.Id));
        Assert.Equal(("Ben Birch", "ben@t.example"), (peers[1].Contact.Info.DisplayName, peers[1].Email));
    }

    [Fact]
    public async Task OwnPhotoAndAPeersPhotoAreFetchedAndNoPhotoGivesNoProfile()
    {
        var ben = await fixture.StartDevice("ben");
        var feature = (PeerFeature<T2600HzDevice>)ben.GetFeature(FeatureType.Peer);
        var peers = await feature.FetchPeers();

        var own = await feature.FetchMyProfile();
        var peer = await feature.FetchPeerProfile(peers[1]);
        // peers[2] has no photo, so its profile is expected to be null rather than a profile with
        // an empty photo.
        var none = await feature.FetchPeerProfile(peers[2]);
        await ben.Unload();

        Assert.Equal(("image/gif", "image/gif"), (own.Photo.MediaType, peer.Photo.MediaType));
        Assert.Equal(Convert.FromBase64String("R0lGODlhAQABAAAAACw="), peer.Photo.Bytes);
        Assert.Null(none);
    }

    [Fact]
    public async Task CallHistoryListsRecordsWithTheirDirectionAndBlankedNamesAndCallsMade()
    {
        var ann = await fixture.StartDevice("ann");
        var telephony = (TelephonyFeature<T2600HzDevice>)ann.GetFeature(FeatureType.Telephony);
        // The call made from d-ann-desk reaches the hub only later, so the test waits for it
        // before hanging up. The call must then appear in the history with 5550188 and Ann Ash.
        await telephony.MakeCallAsync(new PreparedNumber("5550188"), new DialingEndpoint("d-ann-desk"));
        await PlatformFixture.Eventually(() => telephony.CallHub.Calls.Length == 1);
        await telephony.Hangup(telephony.CallHub.Calls[0]);
        var history = await ((CallHistoryFeature<T2600HzDevice>)ann.GetFeature(FeatureType.CallHistory)).FetchCallHistory();
        await ann.Unload();

        // h1 is an unanswered incoming call of 30 seconds from +1555202, and h2 is an answered
        // outgoing call to Cy Cedar. h1, h2 and h3 all have an empty caller name.
        var inbound = history.Single(h => h.Id == "h1");
        Assert.Equal((CallDirection.Incoming, "+1555202", "", TimeSpan.FromSeconds(30), false),
            (inbound.Direction, inbound.CallerContact.Info.Tel, inbound.CallerContact.Info.DisplayName, inbound.Duration, inbound.IsAnswered));
        var outbound = history.Single(h => h.Id == "h2");
        Assert.Equal((CallDirection.Outgoing, "", "Cy Cedar", true),
            (outbound.Direction, outbound.CallerContact.Info.DisplayName, outbound.CalledContact.Info.DisplayName, outbound.IsAnswered));
        Assert.Equal("", history.Single(h => h.Id == "h3").CallerContact.Info.DisplayName);
        Assert.Contains(history, h => h.CalledContact.Info.Tel == "5550188" && h.CallerContact.Info.DisplayName == "Ann Ash");
    }

    [Fact]
    public async Task ClientListsTheAccountsDevicesAndContacts()
    {
        var credentials = await fixture.SignIn("ann");
        // The account id comes from the sign-in's CustomData under Const.PrefIdAccountId.
        using var client = new T2600HzClient(credentials.AccessToken.Value, credentials.CustomData[Const.PrefIdAccountId], UcEnvironment.Server);

        var devices = (await client.GetDevices()).Devices;
        var contacts = (await client.GetContacts()).Contacts;

        Assert.Equal(5, devices.Length);
        Assert.Equal(("d-ben-desk", "sip_device", "u-ben"), (devices[3].Id, devices[3].DeviceType, devices[3].OwnerId));
        Assert.Equal(["Ann Ash:201", "Ben Birch:202", "Cy Cedar:203"], contacts.Select(c => $"{c.Name}:{c.InternalNumber}"));
    }
}
