/*
 * Wraps an HTTP API for one account: each request method builds a URL from the base URL, path
 * constants, the account id and any caller-supplied id, then sends it with the token header
 * prepared in the constructor. Most methods pass the URL and headers to HttpClient extension
 * helpers that return a typed DTO. GetPhoto builds its own request and reads raw bytes instead.
 * Authenticate is the one call that passes no token header; it sends hashed credentials with PUT.
 * The HttpClient is disposed with this object only when the constructor created it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Device.T2600Hz.Client.DTO;
using Newtonsoft.Json.Linq;
using UC.Common.Extensions;
using UC.Common.Graphics;
using UC.Common.Networking;
using UC.Common.Shims;
using UC.Common.Utils;

namespace Device.T2600Hz.Client
{
    public class T2600HzClient : IDisposable
    {
        #region ATTRIBUTES

        private readonly HttpClient _httpClient;
        /// <summary>
        /// True only when the constructor created the HttpClient itself; a client passed in by the
        /// caller is left for the caller to dispose.
        /// </summary>
        private readonly bool _disposeClient;
        /// <summary>
        /// Holds the single token header, built once and shared by every helper call that passes
        /// headers.
        /// </summary>
        private readonly Dictionary<string, string> _headers;
        private readonly string _token;

        public HttpClient HttpClient => _httpClient;
        public string Token => _token;

        private readonly string _accountId;
        public string AccountId => _accountId;

        private readonly string _baseUrl;
        public string BaseUrl => _baseUrl;

        #endregion ATTRIBUTES

        #region CONSTRUCTORS

        public T2600HzClient(string token, string accountId, string baseUrl, HttpClient httpClient = null)
        {
            _accountId = accountId;
            _baseUrl = baseUrl;
            _token = token;

            _headers = DictionaryUtils.CreateStringDictionaryAndAdd(
                StaticStrings.Auth.XAuthTokenHeader,
                Token);
            
            // With no client passed in, one is taken from the default factory, and this object
            // then owns it.
            _httpClient = httpClient ?? HttpClientFactory.Default.CreateHttpClient();

            _disposeClient = httpClient == null;
        }

        #endregion CONSTRUCTORS

        #region METHODS

        public Task<AuthenticateResponseDto> Authenticate(string accountName, string username, string password)
        {
            // The credential value is the hash of username, a separator constant and password
            // joined in that order. The account name travels beside it inside the data object, and
            // no _headers are passed, so no token is sent.
            return HttpClient.SendJsonForResultAs<AuthenticateResponseDto>(
                HttpMethod.Put,
                BaseUrl + StaticStrings.Auth.UsersAuthEndpoint,
                new JObject
                {
                    {
                        StaticStrings.Auth.Data, new JObject
                        {
                            { StaticStrings.Auth.Credentials, HashUtils.Md5(username + StaticStrings.Encoding.Authentication + password) },
                            { StaticStrings.Auth.AccountName, accountName }
                        }
                    }
                });
        }

        public Task<GetUserResponseDto> GetUser(string userId)
        {
            // URLs are plain concatenation with no separators inserted, so any slashes must come
            // from the constants or the ids. For a user id the result is base URL + accounts
            // segment + AccountId + users segment + userId.
            return HttpClient.GetForResultAs<GetUserResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.UsersEndpoint + userId,
                _headers);
        }

        public async Task<RawImage> GetPhoto(string userId)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get,
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.UsersEndpoint + userId + StaticStrings.Auth.UserPhoto))
            {
                // The token is added by hand because this request bypasses the helpers that take
                // _headers; TryAddWithoutValidation skips header format checks.
                request.Headers.TryAddWithoutValidation(StaticStrings.Auth.XAuthTokenHeader, Token);

                using (var httpResponse = await HttpClient.SendAsync(request))
                {
                    // A non-success status returns null instead of throwing, so callers must check
                    // the result for null.
                    if (!httpResponse.IsSuccessStatusCode) return null;
                    var bytePhoto = await httpResponse.Content.ReadAsByteArrayAsync();
                    // The image keeps the response's media type alongside the bytes so the format
                    // travels with the data.
                    return new RawImage(bytePhoto, httpResponse.Content.Headers.ContentType.MediaType);
                }
            }
        }

        public Task<GetUserDevicesResponseDto> GetUserDevices(string userId)
        {
            return HttpClient.GetForResultAs<GetUserDevicesResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.UsersEndpoint + userId + StaticStrings.Auth.Devices,
                _headers);
        }

        public Task<GetDeviceResponseDto> GetDevice(string deviceId)
        {
            return HttpClient.GetForResultAs<GetDeviceResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.DevicesEndpoint + deviceId,
                _headers);
        }

        public Task<GetUsersResponseDto> GetUsers()
        {
            // Unlike the per-user paths, this uses the Users constant and appends no id, giving an
            // account-wide list.
            return HttpClient.GetForResultAs<GetUsersResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.Users,
                _headers);
        }

        public Task<GetDevicesResponseDto> GetDevices()
        {
            return HttpClient.GetForResultAs<GetDevicesResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.Devices,
                _headers);
        }

        public Task<GetContactsResponseDto> GetContacts()
        {
            return HttpClient.GetForResultAs<GetContactsResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.Contacts,
                _headers);
        }

        public Task<GetCdrsResponseDto> GetCdrs(string userId)
        {
            return HttpClient.GetForResultAs<GetCdrsResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.UsersEndpoint + userId + StaticStrings.Auth.LegsCdr,
                _headers);
        }

        /// <summary>
        /// Places a call with a GET request whose destination is escaped into the URL's last segment.
        /// </summary>
        public Task<QuickCallResponseDto> MakeCall(string deviceId, string destination)
        {
            // Escaping keeps characters such as '/', '?' or '#' in the destination from changing
            // the path or starting a query string.
            return HttpClient.GetForResultAs<QuickCallResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.DevicesEndpoint + deviceId + StaticStrings.Auth.QuickCall + Uri.EscapeDataString(destination),
                _headers);
        }


        public Task<GeneralResponseDto> Hangup(string channel)
        {
            // Hangup and TransferBlind post to the same channel URL and differ only in the action
            // inside data; TransferBlind also sends the target.
            return HttpClient.PostJsonForResultAs<GeneralResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.Channels + channel,
                new JObject
                {
                    { StaticStrings.Auth.Data , new JObject
                        {
                            { StaticStrings.Auth.Action, StaticStrings.Auth.Hangup }
                        }
                    }
                },
                _headers);
        }

        public Task<GeneralResponseDto> TransferBlind(string channel, string destination)
        {
            return HttpClient.PostJsonForResultAs<GeneralResponseDto>(
                BaseUrl + StaticStrings.Auth.AccountsEndpoint + AccountId + StaticStrings.Auth.Channels + channel,
                new JObject
                {
                    { StaticStrings.Auth.Data , new JObject
                        {
                            { StaticStrings.Auth.Action, StaticStrings.Auth.TransferBlind },
                            { StaticStrings.Auth.Target, destination }
                        }
                    }
                },
                _headers);
        }

        public void Dispose()
        {
            // Disposing only the constructor-created client keeps a shared, caller-owned
            // HttpClient usable after this object is disposed.
            if (_disposeClient)
                HttpClient?.Dispose();
        }

        #endregion METHODS
    }
}
