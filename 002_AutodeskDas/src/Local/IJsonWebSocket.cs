/*
 * Websocket abstraction for JSON messages: receive a parsed message, close, or send a typed
 * WebSocketMessage, each with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    internal interface IJsonWebSocket
    {
        Task<IWebSocketMessage> ReceiveAsync(CancellationToken cancellationToken = default);
        Task CloseAsync(CancellationToken cancellationToken = default);
        Task SendAsync<T>(WebSocketMessage<T> obj, CancellationToken cancellationToken = default) where T : class;
    }
}
