/*
 * These are the literal strings the client and the platform share: REST paths, JSON field names,
 * the auth header and socket action names. Endpoints with a trailing slash, such as "/users/", are
 * followed by an id, and those without one, such as "/users", name a whole collection. The
 * platform stub's routes /v2/accounts/{a}/users and /v2/accounts/{a}/users/{u} match both forms.
 */
namespace Device.T2600Hz.Client
{
    /// <summary>
    /// Names of the platform's endpoints, JSON fields and socket actions.
    /// </summary>
    public static class StaticStrings
    {
        public static class Auth
        {
            /// <summary>
            /// This header name matches the one the platform stub reads the session token from.
            /// </summary>
            public const string XAuthTokenHeader = "X-Auth-Token";
            public const string UsersAuthEndpoint = "/user_auth";
            public const string Data = "data";
            public const string Credentials = "credentials";
            public const string AccountName = "account_name";
            public const string AccountsEndpoint = "/accounts/";
            public const string UsersEndpoint = "/users/";
            public const string Users = "/users";
            public const string DevicesEndpoint = "/devices/";
            public const string Devices = "/devices";
            public const string UserPhoto = "/photo";
            public const string Contacts = "/contacts";
            public const string LegsCdr = "/cdrs";
            public const string QuickCall = "/quickcall/";
            public const string Channels = "/channels/";
            /// <summary>
            /// A channel action body carries "action" as "hangup", or as "transfer" together with
            /// "target". The stub rejects any other body with 400.
            /// </summary>
            public const string Action = "action";
            public const string Hangup = "hangup";
            public const string TransferBlind = "transfer";
            public const string Target = "target";
        }

        public static class Encoding
        {
            /// <summary>
            /// Separator of user name and password in the md5 credentials.
            /// </summary>
            public const string Authentication = ":";
        }

        public static class Websocket
        {
            /// <summary>
            /// Socket messages are told apart by their "action" field: "event" for pushed call
            /// events and "subscribe" for subscription replies.
            /// </summary>
            public const string Events = "event";
            public const string Subscribe = "subscribe";
            public const string ClientDisconnected = "ClientDisconnected";
        }
    }
}
