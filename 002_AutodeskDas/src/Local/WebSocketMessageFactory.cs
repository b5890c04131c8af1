/*
 * Holds the action names used by the WebSocket protocol and builds outgoing error, status and
 * result messages, each wrapped in a WebSocketMessage with the matching action. Incoming text goes
 * the other way through Deserialize, which hands the work to WebSocketMessageConverter.
 */
using Autodesk.Das.Shared.Models;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.Das.Local
{
    internal class WebSocketMessageFactory
    {
        public const string ErrorAction = "Error";
        public const string StatusAction = "Status";
        public const string OutputFileReadyAction = "OutputFileReady";
        public const string OutputJsonReadyAction = "OutputJsonReady";
        public const string PostWorkItemAction = "PostWorkItem";
        public const string CancelWorkItemAction = "CancelWorkItem";

        /// <summary>
        /// Errors are sent without a priority argument, so they keep the constructor default of 0.
        /// The id defaults to null when no work item is given.
        /// </summary>
        public static WebSocketMessage<WorkItemError> CreateWorkItemError(string conversationId, string msg, SimpleId? id = null)
        {
            return new WebSocketMessage<WorkItemError>(conversationId, ErrorAction, new WorkItemError(id, msg));
        }

        public static WebSocketMessage<WorkItemStatus> CreateWorkItemStatus(string conversationId, WorkItemStatus status, int priority = 0)
        {
            return new WebSocketMessage<WorkItemStatus>(conversationId, StatusAction, status, null, priority);
        }

        public static WebSocketMessage<WorkItemResult> CreateWorkItemResult(string conversationId, WorkItemResultFile result, int priority = 0)
        {
            return new WebSocketMessage<WorkItemResult>(conversationId, OutputFileReadyAction, result, null, priority);
        }

        public static WebSocketMessage<WorkItemResult> CreateWorkItemResult(string conversationId, WorkItemResultJson result, int priority = 0)
        {
            return new WebSocketMessage<WorkItemResult>(conversationId, OutputJsonReadyAction, result, null, priority);
        }

        /// <summary>
        /// A fresh converter for each call keeps its reentrancy flag local to this one read. A null
        /// result, such as from the JSON text null, is turned into an exception.
        /// </summary>
        public static IWebSocketMessage Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<IWebSocketMessage>(json, new WebSocketMessageConverter()) ?? throw new JsonSerializationException();
        }
    }
}
