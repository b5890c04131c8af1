/*
 * A generic envelope for WebSocket traffic: a required action and typed data, plus an optional
 * conversation id and headers that are dropped from JSON when null. Headers has no constructor
 * parameter, so it is set by an initializer or by the JSON reader.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
	public class WebSocketMessage<T>
	{
		public WebSocketMessage(string conversationId, WebSocketActions action, T data)
		{
			ConversationId = conversationId;
			Action = action;
			Data = data;
		}

		[JsonProperty(PropertyName = "conversationId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string ConversationId { get; init; }

		[JsonProperty(PropertyName = "action", Required = Required.Always)]
		public WebSocketActions Action { get; init; }

		[JsonProperty(PropertyName = "data", Required = Required.Always)]
		public T Data { get; init; }

		[JsonProperty(PropertyName = "headers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public Header Headers { get; init; }
	}
}
