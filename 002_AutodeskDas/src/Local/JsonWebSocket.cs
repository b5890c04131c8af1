/*
 * Adapts a raw WebSocket to whole JSON messages. ReceiveAsync gathers frames into one buffer until
 * EndOfMessage and hands the UTF-8 text to WebSocketMessageFactory; SendAsync serializes with
 * ToString and writes one final text frame. A one-slot semaphore puts sends in sequence, because a
 * WebSocket allows only one send in progress and several tasks may send on the same socket.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    /// <summary>
    /// One JSON text message per WebSocket message, in both directions. Sends go one at a time.
    /// </summary>
    internal class JsonWebSocket : IJsonWebSocket
    {
        private readonly WebSocket socket;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public JsonWebSocket(WebSocket socket)
        {
            this.socket = socket;
        }

        /// <summary>
        /// Reads one whole message, all its frames, and deserializes it. Returns null once the
        /// client closes, after answering the close.
        /// </summary>
        public async Task<IWebSocketMessage> ReceiveAsync(CancellationToken cancellationToken = default)
        {
            // Frames are read in 4096-byte chunks; a 10000-byte message takes three reads of 4096,
            // 4096 and 1808 bytes.
            var buffer = new byte[4096];
            using var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // Answering the close completes the close handshake.
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancellationToken);
                    return null;
                }
                message.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);

            // Decoding happens only after all frames arrive, so a multi-byte character split
            // across frames is still decoded correctly.
            return WebSocketMessageFactory.Deserialize(Encoding.UTF8.GetString(message.ToArray()));
        }

        public async Task SendAsync<T>(WebSocketMessage<T> obj, CancellationToken cancellationToken = default) where T : class
        {
            // Serializing before waiting keeps the lock held only for the send itself.
            var bytes = Encoding.UTF8.GetBytes(obj.ToString());
            await sendLock.WaitAsync(cancellationToken);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancellationToken);
            }
            finally
            {
                // Released in finally, so a failed send cannot block every later send.
                sendLock.Release();
            }
        }

        public Task CloseAsync(CancellationToken cancellationToken = default)
        {
            return socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, cancellationToken);
        }
    }
}
