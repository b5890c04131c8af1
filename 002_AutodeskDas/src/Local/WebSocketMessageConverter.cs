/*
 * Reads an incoming WebSocket message into the concrete WebSocketMessage type chosen by its action
 * field. PostWorkItem yields a WorkItem payload, CancelWorkItem yields a SimpleId payload, and any
 * other or missing action throws. The whole object is first buffered into a JObject, so the action
 * can be inspected before the payload type is known.
 */
using System;
using Autodesk.Das.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.Das.Local
{
    internal class WebSocketMessageConverter : CustomCreationConverter<IWebSocketMessage>
    {
        /// <summary>
        /// This method will not be called, since we override the ReadJson method.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns>Nothing, since this method is not used.</returns>
        /// <exception cref="NotImplementedException">Thrown when invoked as this code is unreachable.</exception>
        public override IWebSocketMessage Create(Type objectType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Cleared while ReadJson runs, so the nested Deserialize calls for
        /// WebSocketMessage&lt;T&gt; fall back to default deserialization instead of re-entering
        /// this converter. WebSocketMessage&lt;T&gt; is itself an IWebSocketMessage, so it would
        /// otherwise match this converter again.
        /// </summary>
        private bool active = true;

        public override bool CanConvert(Type objectType)
        {
            return active && base.CanConvert(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
                throw new JsonSerializationException($"Expected object but got {reader.TokenType}.");

            JObject jsonObject = JObject.Load(reader);

            active = false;

            try
            {
                IWebSocketMessage? msg;
                switch (jsonObject["action"]?.Value<string>())
                {
                    case WebSocketMessageFactory.PostWorkItemAction:
                        msg = serializer.Deserialize<WebSocketMessage<WorkItem>>(jsonObject.CreateReader());
                        break;
                    case WebSocketMessageFactory.CancelWorkItemAction:
                        var cancelMsg = serializer.Deserialize<WebSocketMessage<SimpleId>>(jsonObject.CreateReader());
                        // Cancel messages carry no priority. A null value makes the Priority
                        // property drop out whenever the message is serialized.
                        cancelMsg.NullifyPriority();
                        msg = cancelMsg;
                        break;
                    default:
                        throw new JsonSerializationException($"Expected action attribute with {WebSocketMessageFactory.PostWorkItemAction} or {WebSocketMessageFactory.CancelWorkItemAction}.");
                }
                return msg ?? throw new JsonSerializationException();
            }
            finally
            {
                // Restored even when a read fails, so the next message goes through this converter
                // again.
                active = true;
            }
        }
    }
}
