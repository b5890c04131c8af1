/*
 * Header names that carry a websocket connection id and a conversation id.
 */
namespace Autodesk.Das.Shared.Models
{
    public static class WebSocketConstants
    {
        public const string ConnectionIdHeaderName = "x-das-websocket-id";
        public const string ConversationIdHeaderName = "x-das-websocket-conversation-id";
    }
}
