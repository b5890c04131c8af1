/*
 * String-keyed map of arbitrary values, written as a JSON object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Autodesk.Das.Shared.Models
{
    [JsonDictionary]
    public class Multipart : Dictionary<string, object>
    {
    }
}
