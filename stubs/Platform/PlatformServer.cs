// Stand-in for the hosted telephony platform: the REST API under /v2 and one WebSocket endpoint,
// on the framework's own web server. Tests start it in their process with a seed of their own.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Platform;

public static class PlatformServer
{
    public const string TokenHeader = "X-Auth-Token";

    /// <summary>
    /// Builds the server over the seed at the given path, or the seed.json that ships beside it.
    /// </summary>
    public static WebApplication Create(string[] args, string seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(new PlatformState(JsonNode.Parse(
            File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")))));
        var app = builder.Build();
        var platform = app.Services.GetRequiredService<PlatformState>();

        app.UseWebSockets();
        app.Use(async (context, next) =>
        {
            if (context.WebSockets.IsWebSocketRequest)
                await platform.Serve(await context.WebSockets.AcceptWebSocketAsync());
            else
                await next();
        });

        app.MapPut("/v2/user_auth", async (HttpContext context) =>
        {
            var data = (await JsonNode.ParseAsync(context.Request.Body))?["data"];
            var session = platform.SignIn((string)data?["account_name"], (string)data?["credentials"]);
            return session == null
                ? Error(401, "invalid credentials")
                : Results.Json(new JsonObject
                {
                    ["auth_token"] = session.Token,
                    ["status"] = "success",
                    ["data"] = new JsonObject
                    {
                        ["account_id"] = session.AccountId,
                        ["owner_id"] = session.UserId,
                        ["account_name"] = (string)platform.Accounts[session.AccountId]["name"]
                    }
                });
        });

        var accounts = app.MapGroup("/v2/accounts/{a}").AddEndpointFilter(async (context, next) =>
        {
            var session = platform.Session(context.HttpContext.Request.Headers[TokenHeader]);
            if (session == null) return Error(401, "invalid auth token");
            if (session.AccountId != (string)context.HttpContext.GetRouteValue("a")) return Error(404, "account not found");
            return await next(context);
        });

        accounts.MapGet("/users", (string a) => Data(new JsonArray(platform.Users(a).Select(PublicUser).ToArray())));
        accounts.MapGet("/users/{u}", (string a, string u) => Found(platform.User(a, u), user => Data(PublicUser(user))));
        accounts.MapGet("/users/{u}/devices", (string a, string u) => Found(platform.User(a, u), _ =>
            Data(new JsonArray(platform.Devices(a).Where(d => (string)d["owner_id"] == u).Select(DeviceSummary).ToArray()))));
        accounts.MapGet("/users/{u}/cdrs", (string a, string u) => Found(platform.User(a, u), _ =>
            Data(new JsonArray(platform.Cdrs(a).Where(c => (string)c["owner_id"] == u).Select(c => c.DeepClone()).ToArray()))));
        accounts.MapGet("/users/{u}/photo", (string a, string u) => Found(platform.User(a, u)?["photo"], photo =>
            Results.File(Convert.FromBase64String((string)photo["data"]), (string)photo["content_type"])));
        accounts.MapGet("/devices", (string a) => Data(new JsonArray(platform.Devices(a).Select(DeviceSummary).ToArray())));
        accounts.MapGet("/devices/{d}", (string a, string d) => Found(platform.Device(a, d), device => Data(device.DeepClone())));
        accounts.MapGet("/contacts", (string a) => Data(new JsonArray(platform.Users(a).Select(user => new JsonObject
        {
            ["name"] = PlatformState.Name(user),
            ["internal_number"] = (string)user["caller_id"]?["internal"]?["number"]
        }).ToArray())));

        // This stub rings no device: the call only exists as legs and socket events. The
        // platform's quick call first rings the device and then dials the number.
        accounts.MapGet("/devices/{d}/quickcall/{number}", async (string a, string d, string number) =>
        {
            var device = platform.Device(a, d);
            return device == null ? Error(404, "device not found") : Data(await platform.QuickCall(a, device, number));
        });

        accounts.MapPost("/channels/{leg}", async (HttpContext context, string a, string leg) =>
        {
            var data = (await JsonNode.ParseAsync(context.Request.Body))?["data"];
            var action = (string)data?["action"];
            if (action != "hangup" && (action != "transfer" || (string)data["target"] == null))
                return Error(400, "action must be hangup, or transfer with a target");
            var found = action == "hangup"
                ? await platform.Hangup(a, leg)
                : await platform.Transfer(a, leg, (string)data["target"]);
            return found ? Data(new JsonObject { ["call_id"] = leg, ["action"] = action }) : Error(404, "channel not found");
        });

        return app;
    }

    private static JsonObject PublicUser(JsonNode user)
    {
        var copy = user.DeepClone().AsObject();
        copy.Remove("password");
        copy.Remove("photo");
        return copy;
    }

    /// <summary>
    /// In this stub every summary reports enabled as true, whereas the platform reports each
    /// device's own enabled setting.
    /// </summary>
    private static JsonObject DeviceSummary(JsonNode device) => new()
    {
        ["id"] = (string)device["id"],
        ["name"] = (string)device["name"],
        ["device_type"] = (string)device["device_type"],
        ["owner_id"] = (string)device["owner_id"],
        ["username"] = (string)device["sip"]?["username"],
        ["enabled"] = true
    };

    private static IResult Data(JsonNode data) => Results.Json(new JsonObject { ["data"] = data, ["status"] = "success" });

    private static IResult Found(JsonNode node, Func<JsonNode, IResult> reply) => node == null ? Error(404, "not found") : reply(node);

    private static IResult Error(int status, string message) =>
        Results.Json(new JsonObject { ["status"] = "error", ["message"] = message }, statusCode: status);
}
