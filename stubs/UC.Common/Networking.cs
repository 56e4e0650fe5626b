// Stand-in for the host client's SDK (UC.Common): HTTP helpers and images. The host program that
// loads the plug-in can't be had here.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UC.Common.Networking
{
    public class HttpClientFactory
    {
        public static HttpClientFactory Default { get; } = new HttpClientFactory();

        /// <summary>
        /// The wrapper, where given, puts its own handler around the plain one.
        /// </summary>
        public HttpClient CreateHttpClient(Func<HttpClientHandler, HttpMessageHandler> wrap = null)
        {
            var handler = new HttpClientHandler();
            return new HttpClient(wrap?.Invoke(handler) ?? handler);
        }
    }

    /// <summary>
    /// Hands a line on each request and each response to the given callbacks.
    /// </summary>
    public class HttpClientLoggingHandler2 : DelegatingHandler
    {
        private readonly Action<string> _before;
        private readonly Action<string> _after;

        public HttpClientLoggingHandler2(HttpMessageHandler inner, Action<string> before, Action<string> after)
            : base(inner)
        {
            _before = before;
            _after = after;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _before?.Invoke($"{request.Method} {request.RequestUri}");
            var response = await base.SendAsync(request, cancellationToken);
            _after?.Invoke($"{(int)response.StatusCode} {request.Method} {request.RequestUri}");
            return response;
        }
    }
}

namespace UC.Common.Extensions
{
    public static class HttpClientExtensions
    {
        public static Task<T> GetForResultAs<T>(this HttpClient client, string url, Dictionary<string, string> headers) =>
            client.SendJsonForResultAs<T>(HttpMethod.Get, url, null, headers);

        public static Task<T> PostJsonForResultAs<T>(this HttpClient client, string url, JObject body, Dictionary<string, string> headers) =>
            client.SendJsonForResultAs<T>(HttpMethod.Post, url, body, headers);

        /// <summary>
        /// Sends the body as JSON and reads the reply as T; a status that is not success throws
        /// with the reply's text.
        /// </summary>
        public static async Task<T> SendJsonForResultAs<T>(this HttpClient client, HttpMethod method, string url, JObject body,
            Dictionary<string, string> headers = null)
        {
            using var request = new HttpRequestMessage(method, url);
            foreach (var header in headers ?? new Dictionary<string, string>())
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (body != null)
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");

            using var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {text}", null, response.StatusCode);
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}

namespace UC.Common.Graphics
{
    public class RawImage
    {
        public byte[] Bytes { get; }
        public string MediaType { get; }

        public RawImage(byte[] bytes, string mediaType)
        {
            Bytes = bytes;
            MediaType = mediaType;
        }
    }
}
