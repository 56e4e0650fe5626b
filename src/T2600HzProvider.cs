/*
 * Logs in with an account name, username and password, then uses the stored token and ids to build
 * a user profile and a list of device profiles. ProvideCredentials has to run first, because the
 * other two methods read the account id and user id it writes into CustomData. Each method opens
 * its own T2600HzClient and disposes it before returning. GetDeviceProfiles turns cellphones and
 * softphones into device profiles and removes them from the dialing endpoint map. The devices
 * still in that map are published through one registrar profile placed first in the result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Device.T2600Hz.Client;
using Device.T2600Hz.Client.DTO;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Extensions;
using UC.Common.OAuth;
using Websocket.Client;

namespace Device.T2600Hz
{
    public class T2600HzProvider : IProfileProvider, ICredentialsProvider
    {
        public String Id => Const.ProviderId;
        public const string Tag = "T2600Hz";
        private static bool IsEnabled => Branding.Current.GetString(Const.ConfigEnabled).ToSafe(true);
        public static OAuthParams GetOAuthParams() => OAuthParams.FromBranding();

        /// <summary>
        /// Auth token is our AccessToken
        /// </summary>
        public async Task<UserProfile> GetUserProfile(LoginCredentials credentials)
        {
            // The client is built from the access token and account id that ProvideCredentials
            // stored.
            using (var client = new T2600HzClient(credentials.AccessToken.Value, credentials.CustomData[Const.PrefIdAccountId], UcEnvironment.Server))
            {
                var userId = credentials.CustomData[Const.PrefUserId];
                var user = await client.GetUser(userId);
                // The internal extension is the user's internal caller-id number.
                var ext = user.User.CallerId.Internal.Number;
                // The external number comes from branding, not from the API, with Const.Default as
                // the fallback.
                var extName = Branding.Current.TryGetStringOrDefault(Const.PrefTelExternalName, Const.Default);

                return new UserProfile
                {
                    UserId = userId, 
                    InternalTel = ext, 
                    ExternalTel = extName, 
                    Name = String.Join(Const.Space, user.User.FirstName, user.User.LastName), 
                    Email = user.User.Email
                };
            }
        }

        public async Task<DeviceProfile[]> GetDeviceProfiles(LoginCredentials credentials)
        {
            using (var client = new T2600HzClient(credentials.AccessToken.Value, credentials.CustomData[Const.PrefIdAccountId], UcEnvironment.Server))
            {
                // get account info
                bool hasSoftphone = false;
                // The account id also serves as the registrar profile's domain.
                var domain = credentials.CustomData[Const.PrefIdAccountId];
                var username = credentials.CustomData[Const.PrefUserId];
                var userDevices = (await client.GetUserDevices(username)).UserDevices;

                // collect dialing endpoints
                int internalExtensionOrdinal = 0;
                Dictionary<string, DialingEndpointInfo> dialingEndpoints = null;

                // The server URI is only used as the host fallback when branding gives no host.
                var myUri = new Uri(credentials.Server);
                string asteriskHost = Branding.Current.TryGetStringOrDefault(Const.PrefCredsAsteriskHost, Const.Default);

                int asteriskPort = 5060;
                string platformVersion = Const.Default;
                if (!asteriskHost.IsNullOrEmpty())
                {
                    // A value such as host:5070 splits into host and port 5070. A value with no
                    // colon, or with more than one, is used whole with port 5060.
                    var splittedHost = asteriskHost.Split(':');
                    if (splittedHost.Length == 2)
                    {
                        asteriskHost = splittedHost[0];
                        // If the port text does not parse, the port stays at 5060.
                        if (!Int32.TryParse(splittedHost[1], out asteriskPort)) asteriskPort = 5060;
                    }
                }
                else
                {
                    // With no branded host, the host of the credentials server is used on SIP port
                    // 5060.
                    asteriskHost = myUri.Host;
                    asteriskPort = 5060;
                }


                var deviceProfiles = new List<DeviceProfile>();

                // prepare endpoint info
                // Every device starts in the dialing directory; duplicate device ids make
                // ToDictionary throw. Ordinals count up from 0 in list order and are not
                // renumbered after removals.
                dialingEndpoints = userDevices.ToDictionary(dev => dev.Id, dev =>
                {
                    // Every device that is not a desk phone gets Registrar class, and only those
                    // devices pass true as the last constructor argument.
                    var deviceClass = DeviceClass.Registrar;
                    if (dev.DeviceType == Const.DeviceTypeDeskPhone)
                    {
                        deviceClass = DeviceClass.DeskPhone;
                    }

                    return new DialingEndpointInfo(dev.Id, dev.Username, dev.Name, deviceClass, deviceClass == DeviceClass.Registrar)
                    {
                        Ordinal = internalExtensionOrdinal++
                    };
                });

                // Select is lazy, but AddRange enumerates it here. The map removals and the
                // hasSoftphone update therefore finish before the registrar below reads
                // dialingEndpoints.
                deviceProfiles.AddRange(userDevices.Select(dev =>
                {
                    if (dev.DeviceType == Const.DeviceTypeCellphone)
                    {
                        // The profile username is the login username, not the device's username.
                        dialingEndpoints.Remove(dev.Id);
                        return new DeviceProfile(dev.Id)
                        {
                            DeviceClass = DeviceClass.Mobile,
                            DeviceType = DeviceType.Mobile,
                            Username = credentials.Username
                        };
                    }

                    if (dev.DeviceType == Const.DeviceTypeSoftphone)
                    {
                        hasSoftphone = true;
                        dialingEndpoints.Remove(dev.Id);
                        // The SIP password is not in the device list, so each softphone needs its
                        // own device fetch.
                        var device = client.GetDevice(dev.Id).Result.Device;
                        return new DeviceProfile(dev.Id)
                        {
                            Username = dev.Username,
                            Password = device.Sip.Password,
                            Server = asteriskHost,
                            Port = asteriskPort,
                            Domain = asteriskHost,
                            Extension = dev.Username,
                            DeviceType = DeviceType.Sip,
                            DeviceClass = DeviceClass.Softphone,
                            CustomData = { { Const.SelfContained, bool.TrueString } }
                        }.WithAudioInfo().WithNetworkInfo();
                    }

                    // Other device types produce no profile and remain only as dialing endpoints
                    // on the registrar.
                    return null;
                }).Where(c => c != null));

                if (!hasSoftphone)
                {
                    _ = IsEnabled;
                }

                // add options endpoint
                var registrar = new DeviceProfile(Const.RegistrarId)
                {
                    Username = username,
                    Domain = domain,
                    Server = credentials.Server,
                    AccessToken = credentials.AccessToken,
                    DeviceClass = DeviceClass.Registrar,
                    DeviceType = DeviceType.Websocket,
                    DialingEndpoints = dialingEndpoints?.Values.ToArray(),
                    PlatformVersion = platformVersion
                };
                // The resolved asterisk host, with the port removed, is also exposed in the
                // registrar's custom data.
                registrar.CustomData.Add(Const.AsteriskHost, asteriskHost);

                // Index 0 puts the registrar ahead of every device profile.
                deviceProfiles.Insert(0, registrar);

                return deviceProfiles.ToArray();
            }
        }

        public Task ChangePassword(LoginCredentials creds, string oldPassword, string newPassword)
        {
            // Password changes are not supported, and this throws when called rather than
            // returning a faulted task.
            throw new NotSupportedException();
        }

        public async Task<LoginCredentials> ProvideCredentials(LoginCredentials creds, String providerId, bool auto)
        {
            // No token or account id exists yet, so the client is created without them for
            // authentication.
            using (var api = new T2600HzClient(null, null, UcEnvironment.Server))
            {
                var authRes = await api.Authenticate(creds.AccountName, creds.Username, creds.Password);

                var authToken = authRes.AuthToken;
                var accountId = authRes.Data.AccountId;
                var userId = authRes.Data.OwnerId;

                // The clone keeps the original login fields. CustomData is then replaced entirely,
                // so it holds only the account id and the user id, which later calls read.
                var extended = (LoginCredentials)creds.Clone();
                // The auth token is wrapped as a permanent access token.
                extended.AccessToken = AccessToken.Permanent(authToken);
                extended.CustomData = new Dictionary<string, string>
                {
                    {Const.PrefIdAccountId, accountId},
                    {Const.PrefUserId, userId}
                };

                return extended;
            }
        }
    }
}
