using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// Converts to appropriate <see cref="IArgument"/> types on deserialization.
    /// </summary>
    [JsonConverter(typeof(ArgumentConverter))]
    public interface IArgument
    {
        /// <summary>
        /// Checks each URL the argument carries against the given set of allowed bases.
        /// </summary>
        void VerifyUrls(ISet<Uri> allowedUrlBaseSet);
    }
}
