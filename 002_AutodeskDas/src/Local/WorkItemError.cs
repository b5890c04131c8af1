using Autodesk.Das.Shared.Models;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.Das.Local
{
    // Class to represent a work item error.
    internal class WorkItemError
    {
        /// <summary>
        /// The ID for the work item corresponding to the error. This corresponds to the
        /// ID value of the WorkItem passed in the WebSocketProtocol::PostWorkItem call, not the Id of the
        /// Autodesk.Das.Shared.Models.WorkItem returned by a call to the Design Automation for the cloud REST api DAService::CreateWorkItems.
        /// A value of 0 indicates an invalid or unrecognized ID.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public SimpleId Id { get; private set; }

        /// <summary>
        /// A text description of the error.
        /// </summary>
        [JsonProperty(PropertyName = "message", Required = Required.Always)]
        public string Message { get; private set; }

        /// <summary>
        /// The factory passes its optional id straight through, so Id may be null. Message is
        /// Required.Always, so a null message makes serialization throw.
        /// </summary>
        public WorkItemError(SimpleId id, string message)
        {
            this.Id = id;
            this.Message = message;
        }
    }
}
