using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Device.T2600Hz;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Platform;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Core;
using UC.Common.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Device.T2600Hz.Tests;

/// <summary>
/// The platform stand-in on a free loopback port with the tests' seed, and the host's settings
/// pointed at it, as the example sets them.
/// </summary>
public sealed class PlatformFixture : IAsyncLifetime
{
    private WebApplication _app;

    public PlatformState Platform { get; private set; }
    public string WebsocketServer { get; private set; }

    public async Task InitializeAsync()
    {
        _app = PlatformServer.Create(["--urls", "http://127.0.0.1:0"], "test-seed.json");
        await _app.StartAsync();
        Platform = _app.Services.GetRequiredService<PlatformState>();
        var url = _app.Urls.First();
        UcEnvironment.Server = url + "/v2";
        Branding.Login.WebsocketServer.Value = WebsocketServer = "ws" + url.Substring("http".Length);
    }

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    public Task<LoginCredentials> SignIn(string username) =>
        new T2600HzProvider().ProvideCredentials(new LoginCredentials
        {
            AccountName = "test", Username = username, Password = username + "-pw", Server = UcEnvironment.Server
        }, null, false);

    /// <summary>
    /// Loads the device from the registrar and user profiles and runs its keep-alive, as the host does.
    /// </summary>
    public async Task<T2600HzDevice> StartDevice(string username)
    {
        var provider = new T2600HzProvider();
        var credentials = await SignIn(username);
        var profile = await provider.GetUserProfile(credentials);
        var registrar = (await provider.GetDeviceProfiles(credentials))[0];
        var device = new T2600HzDevice();
        await device.Load(new DeviceLoadInfo
        {
            AccessToken = registrar.AccessToken,
            Domain = registrar.Domain,
            Username = registrar.Username,
            Host = registrar.Server,
            InternalTel = profile.InternalTel,
            OwnerName = profile.Name,
            CustomData = { [Dict.TelephonyRef] = Convert.ToBase64String(Encoding.UTF8.GetBytes(registrar.Id)) }
        });
        var subscribers = Platform.Subscribers("acc-t", Dict.Channel_bridged);
        await device.KeepAlive();
        // Subscribing only queues the request: wait until the platform has taken it.
        if (device.IsReady) await Eventually(() => Platform.Subscribers("acc-t", Dict.Channel_bridged) > subscribers);
        return device;
    }

    public static async Task Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }
}

[CollectionDefinition(nameof(PlatformFixture))]
public class PlatformCollection : ICollectionFixture<PlatformFixture>
{
}
