// Does the host client's part, and no more: signs in through the provider, loads the device with
// the registrar profile, and runs each job by typed commands. Run as
// dotnet run --project example -- http://127.0.0.1:5080 <account name> <user name> <password>
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Device.T2600Hz;
using Device.T2600Hz.Client;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;

// Exactly four arguments are required. Anything else prints the usage and exits with 2, which sets
// it apart from 1 for a failed sign-in and 0 for a normal end.
if (args.Length != 4)
{
    Console.WriteLine("usage: example <platform url> <account name> <user name> <password>");
    return 2;
}

var url = args[0].TrimEnd('/');
UcEnvironment.Server = url + "/v2";
Branding.Login.WebsocketServer.Value = "ws" + url.Substring("http".Length);

var provider = new T2600HzProvider();
LoginCredentials credentials;
try
{
    // The profile calls below use the credentials returned here, not the ones typed. Only an HTTP
    // failure is caught, so any other exception ends the program.
    credentials = await provider.ProvideCredentials(new LoginCredentials
    {
        AccountName = args[1], Username = args[2], Password = args[3], Server = UcEnvironment.Server
    }, provider.Id, false);
}
catch (HttpRequestException ex)
{
    Console.WriteLine($"sign-in failed: {ex.Message}");
    return 1;
}

var profile = await provider.GetUserProfile(credentials);
Console.WriteLine($"user {profile.UserId}: {profile.Name}, internal {profile.InternalTel}, external {profile.ExternalTel}, {profile.Email}");
var profiles = await provider.GetDeviceProfiles(credentials);
foreach (var p in profiles)
{
    Console.WriteLine($"device {p.Id}: {p.DeviceClass} {p.DeviceType}, user {p.Username}, server {p.Server}:{p.Port}" +
                      (p.Password == null ? "" : $", SIP password {p.Password}"));
    // A null endpoint list is treated as empty, so a device without endpoints still prints.
    foreach (var e in p.DialingEndpoints ?? [])
        Console.WriteLine($"  dialing endpoint {e.Ordinal}: {e.Id} {e.Name} ({e.DeviceClass}, {e.Username})");
}

// The first device profile serves as the registrar. Its token, domain and server both load the
// device and build the REST client further down.
var registrar = profiles[0];
var device = new T2600HzDevice();
// The registrar's id reaches the device as the base64 of its UTF-8 bytes under the telephony key,
// so an id "abc" is stored as "YWJj".
await device.Load(new DeviceLoadInfo
{
    AccessToken = registrar.AccessToken,
    Domain = registrar.Domain,
    Username = registrar.Username,
    Host = registrar.Server,
    InternalTel = profile.InternalTel,
    ExternalTel = profile.ExternalTel,
    OwnerName = profile.Name,
    Email = profile.Email,
    CustomData = { [Dict.TelephonyRef] = Convert.ToBase64String(Encoding.UTF8.GetBytes(registrar.Id)) }
});
await device.KeepAlive();
Console.WriteLine($"device ready: {device.IsReady} ({device.HookState})");

// The casts expect these generic feature types, and any other type throws InvalidCastException
// before the loop starts.
var telephony = (TelephonyFeature<T2600HzDevice>)device.GetFeature(FeatureType.Telephony);
var history = (CallHistoryFeature<T2600HzDevice>)device.GetFeature(FeatureType.CallHistory);
var peers = (PeerFeature<T2600HzDevice>)device.GetFeature(FeatureType.Peer);
// FirstOrDefault gives null when the registrar has no dialing endpoints, and MakeCallAsync and
// TransferBlind then receive that null.
var endpoint = registrar.DialingEndpoints.FirstOrDefault();
using var client = new T2600HzClient(registrar.AccessToken.Value, registrar.Domain, registrar.Server);
const string usage = "commands: peers | photo [peer number] | history | call <number> | calls | hangup <call number> | " +
                     "transfer <call number> <number> | devices | contacts | quit";

// The loop ends at end of input, when ReadLine returns null, or on quit. Both paths reach Unload.
while (Console.ReadLine() is { } line)
{
    // Empty entries are dropped, so "call  101" splits into two words. A blank line has no words,
    // which leaves command null for the default case.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var command = words.FirstOrDefault();
    // Quit is checked before the keep-alive, so leaving makes no further keep-alive call.
    if (command == "quit") break;
    try
    {
        // The host's keep-alive: signs in again where the device failed.
        await device.KeepAlive();
        if (!device.IsReady) Console.WriteLine($"device ready: {device.IsReady} ({device.HookState})");
        // The call list is read after the keep-alive, and the calls, hangup and transfer commands
        // all number against this one snapshot.
        var calls = telephony.CallHub.Calls;
        // Call numbers are 1-based, so "hangup 2" picks calls[1]. A non-number throws
        // FormatException and an out-of-range number throws as well; both are caught below and
        // printed.
        Call CallAt(int index) => calls[int.Parse(words[index]) - 1];
        // Matching on the command and the word count sends a wrong number of arguments to the
        // usage text, so "call" without a number prints usage and places no call.
        switch (command, words.Length)
        {
            case ("peers", 1):
                // Peers are numbered from 1, so the numbers match the peer argument of photo.
                var n = 0;
                foreach (var peer in await peers.FetchPeers())
                    Console.WriteLine($"{++n}: {peer.Id} {peer.Contact} {peer.Email}");
                break;
            case ("photo", 1 or 2):
                // With no argument this reads the user's own profile. With a number it fetches the
                // peer list again and takes that 1-based entry, so the number refers to this fetch
                // and not to the last listing.
                var photo = words.Length == 1
                    ? await peers.FetchMyProfile()
                    : await peers.FetchPeerProfile((await peers.FetchPeers())[int.Parse(words[1]) - 1]);
                Console.WriteLine(photo == null ? "no photo" : $"photo: {photo.Photo.MediaType}, {photo.Photo.Bytes.Length} bytes");
                break;
            case ("history", 1):
                foreach (var item in await history.FetchCallHistory())
                    Console.WriteLine($"{item.Direction} {item.StartTimeUtc:u} {item.CallerContact} -> {item.CalledContact}, " +
                                      $"{item.Duration}, answered: {item.IsAnswered}");
                break;
            case ("call", 2):
                await telephony.MakeCallAsync(new PreparedNumber(words[1]), endpoint);
                break;
            case ("calls", 1):
                // Calls are listed from 1 to match the numbers that hangup and transfer take.
                for (var i = 0; i < calls.Length; i++)
                    Console.WriteLine($"{i + 1}: {calls[i].HostId} {calls[i].CallState} {calls[i].Direction} " +
                                      $"{calls[i].Caller} -> {calls[i].Called} [{string.Join(", ", calls[i].Aors)}]");
                break;
            case ("hangup", 2):
                await telephony.Hangup(CallAt(1));
                break;
            case ("transfer", 3):
                await telephony.TransferBlind(CallAt(1), new PreparedNumber(words[2]), endpoint);
                break;
            case ("devices", 1):
                foreach (var d in (await client.GetDevices()).Devices)
                    Console.WriteLine($"{d.Id}: {d.Name} ({d.DeviceType}), owner {d.OwnerId}, user {d.Username}");
                break;
            case ("contacts", 1):
                foreach (var c in (await client.GetContacts()).Contacts)
                    Console.WriteLine($"{c.Name}: {c.InternalNumber}");
                break;
            default:
                Console.WriteLine(usage);
                break;
        }
    }
    catch (Exception ex)
    {
        // A failed command is printed, and the loop goes on to read the next line.
        Console.WriteLine($"failed: {ex.Message}");
    }
}

// Unload runs after either exit from the loop, whether input ended or quit was typed.
await device.Unload();
Console.WriteLine($"device unloaded: ready {device.IsReady} ({device.HookState})");
return 0;
