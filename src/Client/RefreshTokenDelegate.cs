/*
 * Declares an asynchronous callback that takes an AccessToken and resolves to an AccessToken.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UC.Common.Core;

namespace Device.T2600Hz.Client {
    public delegate Task<AccessToken> RefreshTokenDelegate(AccessToken token);
}
