/*
 * A string-to-string map that Json.NET reads and writes as a plain JSON object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Autodesk.Das.Shared.Models
{
    [JsonDictionary]
    public class Header : Dictionary<string, string>
    {
        public Header()
        {
        }
    }
}
