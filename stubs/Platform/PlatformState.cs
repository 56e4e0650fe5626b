// Stand-in for the hosted telephony platform: its accounts from the seed, sign-in sessions, calls
// and their legs, and the sockets that call events go to. Everything outside the seed is in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Platform;

public record Session(string Token, string AccountId, string UserId);

/// <summary>
/// One party's side of a call: the call as a whole is its interaction id.
/// </summary>
public record Leg(string Id, string Account, string InteractionId, JsonNode Owner, string Direction, string Aor,
    string CallerNumber, string CallerName, string CalleeNumber, string CalleeName, DateTime StartUtc);

public class PlatformState
{
    private readonly Dictionary<string, Session> _sessions = new();
    private readonly Dictionary<string, Leg> _legs = new();
    private readonly List<Subscriber> _sockets = new();
    private readonly SemaphoreSlim _lock = new(1, 1);

    public Dictionary<string, JsonNode> Accounts { get; }

    public PlatformState(JsonNode seed)
    {
        Accounts = seed["accounts"].AsArray().ToDictionary(a => (string)a["id"]);
    }

    public IEnumerable<JsonNode> Users(string account) => Accounts[account]["users"].AsArray();
    public IEnumerable<JsonNode> Devices(string account) => Accounts[account]["devices"].AsArray();
    public IEnumerable<JsonNode> Cdrs(string account) => Accounts[account]["cdrs"].AsArray();
    public JsonNode User(string account, string id) => Users(account).FirstOrDefault(u => (string)u["id"] == id);
    public JsonNode Device(string account, string id) => Devices(account).FirstOrDefault(d => (string)d["id"] == id);

    private static string Number(JsonNode user) => (string)user["caller_id"]["internal"]["number"];
    public static string Name(JsonNode user) => $"{user["first_name"]} {user["last_name"]}";

    /// <summary>
    /// The credentials are the md5 of "username:password" in lower-case hex.
    /// </summary>
    public Session SignIn(string accountName, string credentials)
    {
        var account = Accounts.Values.FirstOrDefault(a => (string)a["name"] == accountName);
        var user = account?["users"].AsArray().FirstOrDefault(u => credentials == Convert.ToHexStringLower(
            MD5.HashData(Encoding.UTF8.GetBytes($"{u["username"]}:{u["password"]}"))));
        if (user == null) return null;
        var session = new Session(Guid.NewGuid().ToString("N"), (string)account["id"], (string)user["id"]);
        lock (_sessions) _sessions.Add(session.Token, session);
        return session;
    }

    public Session Session(string token)
    {
        // In this stub a token stays valid until the process ends, whereas the platform's auth
        // tokens expire.
        lock (_sessions) return token == null ? null : _sessions.GetValueOrDefault(token);
    }

    /// <summary>
    /// A call from the device's owner to the number: a leg for the owner and, where the number is
    /// another user's, a leg for that user; each rings and then connects.
    /// </summary>
    public async Task<JsonNode> QuickCall(string account, JsonNode device, string number)
    {
        var owner = User(account, (string)device["owner_id"]);
        var callee = Users(account).FirstOrDefault(u => Number(u) == number);
        var interactionId = Guid.NewGuid().ToString("N");
        await Locked(async () =>
        {
            var legs = new List<Leg>
            {
                NewLeg(account, interactionId, owner, "outbound", (string)device["sip"]?["username"] ?? Number(owner),
                    Number(owner), Name(owner), number, callee == null ? "" : Name(callee))
            };
            if (callee != null)
                legs.Add(NewLeg(account, interactionId, callee, "inbound", Number(callee), Number(owner), Name(owner), number, Name(callee)));
            await Ring(legs);
        });
        return new JsonObject { ["call_interaction_id"] = interactionId, ["caller_id_number"] = Number(owner), ["callee_id_number"] = number };
    }

    public Task<bool> Hangup(string account, string legId) => Locked(async () =>
    {
        if (!_legs.TryGetValue(legId, out var leg) || leg.Account != account) return false;
        foreach (var other in LegsOf(leg.InteractionId))
            await End(other, "hangup");
        return true;
    });

    /// <summary>
    /// Ends the transferring leg as transferor and the others as transferees, then rings the
    /// target, where it is a user's number, from the party on the other side.
    /// </summary>
    public Task<bool> Transfer(string account, string legId, string target) => Locked(async () =>
    {
        if (!_legs.TryGetValue(legId, out var leg) || leg.Account != account) return false;
        foreach (var other in LegsOf(leg.InteractionId))
            await End(other, other == leg ? "transferor" : "transferee");
        var (number, name) = leg.Direction == "outbound" ? (leg.CalleeNumber, leg.CalleeName) : (leg.CallerNumber, leg.CallerName);
        var user = Users(account).FirstOrDefault(u => Number(u) == target);
        if (user != null)
            await Ring([NewLeg(account, leg.InteractionId, user, "inbound", target, number, name, target, Name(user))]);
        return true;
    });

    private Leg NewLeg(string account, string interactionId, JsonNode owner, string direction, string aor,
        string callerNumber, string callerName, string calleeNumber, string calleeName)
    {
        var leg = new Leg(Guid.NewGuid().ToString("N"), account, interactionId, owner, direction, aor,
            callerNumber, callerName, calleeNumber, calleeName, DateTime.UtcNow);
        _legs.Add(leg.Id, leg);
        return leg;
    }

    private async Task Ring(List<Leg> legs)
    {
        // In this stub each leg passes through trying and connected at once, with no ringing or
        // answer between them, whereas the platform's events follow the call's real progress.
        foreach (var state in new[] { "trying", "connected" })
        foreach (var leg in legs)
            await PublishCallEvent(leg.Account, EventData(leg, state));
    }

    private List<Leg> LegsOf(string interactionId) => _legs.Values.Where(l => l.InteractionId == interactionId).ToList();

    /// <summary>
    /// Ends a leg with the event and adds its call record for the leg's owner.
    /// </summary>
    private async Task End(Leg leg, string eventName)
    {
        _legs.Remove(leg.Id);
        var seconds = (long)Math.Ceiling((DateTime.UtcNow - leg.StartUtc).TotalSeconds);
        Accounts[leg.Account]["cdrs"].AsArray().Add(new JsonObject
        {
            ["id"] = $"{leg.StartUtc:yyyyMM}-{leg.Id}",
            ["call_id"] = leg.Id,
            ["interaction_id"] = leg.InteractionId,
            ["owner_id"] = (string)leg.Owner["id"],
            ["direction"] = leg.Direction,
            ["caller_id_number"] = leg.CallerNumber,
            ["caller_id_name"] = leg.CallerName,
            ["callee_id_number"] = leg.CalleeNumber,
            ["callee_id_name"] = leg.CalleeName,
            ["duration_seconds"] = seconds,
            ["billing_seconds"] = seconds,
            ["hangup_cause"] = "NORMAL_CLEARING",
            ["iso_8601_combined"] = leg.StartUtc.ToString("yyyy-MM-ddTHH:mm:ssZ")
        });
        await PublishCallEvent(leg.Account, EventData(leg, eventName));
    }

    private JsonObject EventData(Leg leg, string eventName) => new()
    {
        ["event_name"] = eventName,
        ["call_id"] = leg.Id,
        ["call_direction"] = leg.Direction,
        ["caller_id_number"] = leg.CallerNumber,
        ["caller_id_name"] = leg.CallerName,
        ["callee_id_number"] = leg.CalleeNumber,
        ["callee_id_name"] = leg.CalleeName,
        ["presence_id"] = $"{leg.Owner["presence_id"]}@{Accounts[leg.Account]["realm"]}",
        ["channel_name"] = $"sofia/sipinterface_1/{leg.Aor}@{Accounts[leg.Account]["realm"]}",
        ["custom_channel_vars"] = new JsonObject
        {
            ["owner_id"] = (string)leg.Owner["id"],
            ["account_id"] = leg.Account,
            ["call_interaction_id"] = leg.InteractionId
        }
    };

    /// <summary>
    /// How many sockets subscribed the binding for the account.
    /// </summary>
    public int Subscribers(string account, string binding)
    {
        lock (_sockets) return _sockets.Count(s => s.Bindings.Contains((account, binding)));
    }

    /// <summary>
    /// Sends a call event to every socket that subscribed call_event for the account.
    /// </summary>
    public async Task PublishCallEvent(string account, JsonObject data)
    {
        var message = new JsonObject
        {
            ["action"] = "event",
            ["subscribed_key"] = "call.*.*",
            ["subscription_key"] = $"call.{account}.*.*",
            ["name"] = (string)data["event_name"],
            ["routing_key"] = $"call.{data["event_name"]}.{data["call_id"]}",
            ["data"] = data
        }.ToJsonString();
        List<Subscriber> targets;
        lock (_sockets) targets = _sockets.Where(s => s.Bindings.Contains((account, "call_event"))).ToList();
        foreach (var target in targets)
            await target.Send(message);
    }

    /// <summary>
    /// Answers subscribe requests on one socket until it closes.
    /// </summary>
    public async Task Serve(WebSocket socket)
    {
        var subscriber = new Subscriber(socket);
        var bindings = subscriber.Bindings;
        lock (_sockets) _sockets.Add(subscriber);
        try
        {
            var buffer = new byte[64 * 1024];
            while (socket.State == WebSocketState.Open)
            {
                var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (received.MessageType == WebSocketMessageType.Close) break;
                var request = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
                // In this stub only subscribe requests are answered, and any other action is
                // skipped without a reply. The platform's socket also handles unsubscribe.
                if ((string)request["action"] != "subscribe") continue;
                var session = Session((string)request["auth_token"]);
                var account = (string)request["data"]?["account_id"];
                var binding = (string)request["data"]?["binding"];
                var ok = session != null && session.AccountId == account && binding != null;
                JsonArray subscriptions;
                lock (_sockets)
                {
                    if (ok) bindings.Add((account, binding));
                    subscriptions = new JsonArray(bindings.Select(b => (JsonNode)b.Item2).ToArray());
                }
                await subscriber.Send(new JsonObject
                {
                    ["action"] = "subscribe",
                    ["request_id"] = (string)request["request_id"],
                    ["status"] = ok ? "success" : "error",
                    ["data"] = ok
                        ? new JsonObject { ["subscribed"] = new JsonArray(binding), ["subscriptions"] = subscriptions }
                        : new JsonObject { ["message"] = "invalid auth token or account" }
                }.ToJsonString());
            }
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            lock (_sockets) _sockets.Remove(subscriber);
        }
        if (socket.State == WebSocketState.CloseReceived)
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }

    private async Task<T> Locked<T>(Func<Task<T>> action)
    {
        await _lock.WaitAsync();
        try
        {
            return await action();
        }
        finally
        {
            _lock.Release();
        }
    }

    private Task Locked(Func<Task> action) => Locked(async () => { await action(); return true; });
}

/// <summary>
/// One socket, its bindings, and one send at a time.
/// </summary>
public class Subscriber(WebSocket socket)
{
    private readonly SemaphoreSlim _sending = new(1, 1);

    public HashSet<(string Account, string Binding)> Bindings { get; } = new();

    public async Task Send(string message)
    {
        await _sending.WaitAsync();
        try
        {
            if (socket.State == WebSocketState.Open)
                await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            _sending.Release();
        }
    }
}
