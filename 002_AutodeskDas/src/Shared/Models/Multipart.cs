/*
 * A string-keyed dictionary of arbitrary values that Newtonsoft serializes as a JSON object.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models;

[JsonDictionary]
public class Multipart : Dictionary<string, object>
{
    public Multipart()
    { }
}
