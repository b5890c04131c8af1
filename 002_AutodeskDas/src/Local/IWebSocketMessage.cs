/*
 * Common view of a received websocket message: conversation id, action name and headers.
 */
namespace Autodesk.Das.Local
{

    internal interface IWebSocketMessage
    {
        string ConversationId { get; }
        string Action { get; }
        Shared.Models.Header Headers { get; }
    }
}
