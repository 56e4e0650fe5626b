/*
 * Opens a websocket to the given URL and turns incoming text messages into typed objects. Every
 * received text is first passed raw to the optional constructor callback, then parsed; its action
 * field selects EventDto or WsResponse, and the result goes to MessageHandler. Subscribe sends a
 * subscription request over the socket that Connect starts, and Disconnect closes it with a
 * normal-closure status.
 */
using System;
using System.Threading.Tasks;
using Device.T2600Hz.Client.WsDTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Websocket.Client;

namespace Device.T2600Hz.Client
{
    public class T2600HzWsClient
    {
        public delegate void OnMessageDelegate(Object obj);

        public const Int32 PendingWaitTimeout = 5000;
        
        readonly WebsocketClient _webSocketClient;
        
        OnMessageDelegate _onMessage;
        
        public T2600HzWsClient(string url, Action<string> received = null)
        {
            // With reconnection disabled, a dropped connection is not reopened automatically.
            _webSocketClient = new WebsocketClient(new Uri(url))
            {
                IsReconnectionEnabled = false
            };
            _webSocketClient.MessageReceived.Subscribe(b =>
            {
                // The raw callback runs before parsing, so it also sees messages that
                // ProcessMessage later drops.
                received?.Invoke(b.Text);
                ProcessMessage(b.Text);
            });
        }
        
        private void ProcessMessage(string msg)
        {
            try
            {
                var message = JObject.Parse(msg);
                var action = message.Value<string>(StaticStrings.Auth.Action);
                Object messageObj = null;
                // Any other action, or a missing one, leaves messageObj null and the message is
                // dropped.
                switch (action)
                {
                    case StaticStrings.Websocket.Events:
                        messageObj = message.ToObject<EventDto>();
                        break;
                    case StaticStrings.Websocket.Subscribe:
                        messageObj = message.ToObject<WsResponse>();
                        break;
                }
                
                if (messageObj == null)
                    return;

                // This call sits inside the try, so an exception thrown by MessageHandler is also
                // caught and discarded, just like a parse failure.
                MessageHandler?.Invoke(messageObj);
            }
            catch (Exception)
            {
            }
        }
        
        #region PROPERTIES

        public Uri Url => _webSocketClient.Url;

        public OnMessageDelegate MessageHandler {
            get => _onMessage;
            set => _onMessage = value;
        }
        #endregion PROPERTIES

        #region METHODS

        public async Task Connect()
        {
            // StartOrFail raises a failed connection as an exception to the caller instead of
            // leaving the client silently unstarted.
            await _webSocketClient.StartOrFail().ConfigureAwait(false);
        }

        public Task Subscribe(string token, string accountId, string binding)
        {
            // The request id is the subscribe action followed by the binding, so each binding gets
            // its own id.
            var request = JsonConvert.SerializeObject(new SubscribeRequestDto
            {
                Action = StaticStrings.Websocket.Subscribe,
                AuthToken = token,
                RequestId = StaticStrings.Websocket.Subscribe + binding,
                Data = new SubscribeRequestDataDto
                {
                    AccountId = accountId,
                    Binding = binding
                }
            });
            // Send only queues the message, so the returned task completes before the server has
            // confirmed anything; the confirmation arrives later as a WsResponse.
            _webSocketClient.Send(request);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _webSocketClient?.Dispose();
        }

        public Task Disconnect()
        {
            // The null-coalescing operator returns a completed task when no socket exists;
            // otherwise Stop closes with a fixed reason string.
            return _webSocketClient?.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, StaticStrings.Websocket.ClientDisconnected) ?? Task.CompletedTask;
        }
        #endregion METHODS
    }
}
