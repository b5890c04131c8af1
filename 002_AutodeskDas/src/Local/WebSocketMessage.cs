using Autodesk.Das.Shared.Models;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.Das.Local
{
    // Generic WebSocket base class.
    internal class WebSocketMessage<T> : IWebSocketMessage
    {
        /// <summary>
        /// The priority of the message.
        /// </summary>
        [JsonProperty(PropertyName = "priority", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Priority { get; private set; } = 0;

        /// <summary>
        /// A field that identifies the conversation.
        /// </summary>
        [JsonProperty(PropertyName = "conversationId", Required = Required.Always)]
        public string ConversationId { get; private set; }


        /// <summary>
        /// A field that identifies the action.
        /// </summary>
        [JsonProperty(PropertyName = "action", Required = Required.Always)]
        public string Action { get; private set; }

        /// <summary>
        /// The data payload.
        /// </summary>
        [JsonProperty(PropertyName = "data", Required = Required.Always)]
        public T Data { get; private set; }

        /// <summary>
        /// Any headers.
        /// </summary>
        [JsonProperty(PropertyName = "headers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Header Headers { get; private set; }

        /// <summary>
        /// Priority starts as a number here; only NullifyPriority makes it null, which drops it
        /// from the serialized output.
        /// </summary>
        public WebSocketMessage(string conversationId, string action, T data, Header? headers = null, int priority = 0)
        {
            ConversationId = conversationId;
            Action = action;
            Data = data;
            Headers = headers;
            Priority = priority;
        }

        public override string ToString()
        {
            // Null Priority and Headers are omitted. Action, ConversationId and Data are
            // Required.Always, so a null in any of them makes serialization throw.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Used for cancel requests, so any priority sent with them is discarded and not written
        /// back out.
        /// </summary>
        public void NullifyPriority()
        {
            Priority = null;
        }
    }
}
