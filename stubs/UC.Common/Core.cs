// Stand-in for the host client's SDK (UC.Common): sign-in credentials, tokens, profiles and the
// host's settings. The host program that loads the plug-in can't be had here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UC.Common.Device;

namespace UC.Common
{
    /// <summary>
    /// Settings of the host's environment; the host sets them before it signs in.
    /// </summary>
    public static class UcEnvironment
    {
        public static string Server { get; set; }
    }
}

namespace UC.Common.Core
{
    public class AccessToken
    {
        public string Value { get; set; }

        public static AccessToken Permanent(string value) => new AccessToken { Value = value };
    }

    public class LoginCredentials : ICloneable
    {
        public string AccountName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public AccessToken AccessToken { get; set; }
        public Dictionary<string, string> CustomData { get; set; } = new();

        public object Clone() => MemberwiseClone();
    }

    public class UserProfile
    {
        public string UserId { get; set; }
        public string InternalTel { get; set; }
        public string ExternalTel { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public interface ICredentialsProvider
    {
        Task<LoginCredentials> ProvideCredentials(LoginCredentials creds, string providerId, bool auto);
    }

    public interface IProfileProvider
    {
        string Id { get; }
        Task<UserProfile> GetUserProfile(LoginCredentials credentials);
        Task<DeviceProfile[]> GetDeviceProfiles(LoginCredentials credentials);
        Task ChangePassword(LoginCredentials creds, string oldPassword, string newPassword);
    }
}

namespace UC.Common.OAuth
{
    /// <summary>
    /// OAuth settings of the branding; this host signs in with a password and has none.
    /// </summary>
    public class OAuthParams
    {
        public static OAuthParams FromBranding() => new OAuthParams();
    }
}

namespace UC.Common.Branding
{
    /// <summary>
    /// The host's branding settings, as key and text; the host (the example, a test) sets them.
    /// </summary>
    public class Branding
    {
        public static Branding Current { get; } = new Branding();
        public static LoginBranding Login { get; } = new LoginBranding();

        public Dictionary<string, string> Values { get; } = new();

        public string GetString(string key) => Values.GetValueOrDefault(key);

        public string TryGetStringOrDefault(string key, string defaultValue) =>
            Values.TryGetValue(key, out var value) ? value : defaultValue;
    }

    public class LoginBranding
    {
        public BrandingValue WebsocketServer { get; } = new BrandingValue();
    }

    public class BrandingValue
    {
        public string Value { get; set; }
    }
}
