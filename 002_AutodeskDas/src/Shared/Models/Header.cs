/*
 * A dictionary of strings to nullable strings that Newtonsoft serializes as a plain JSON object.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models;

[JsonDictionary]
public class Header : Dictionary<string, string?>
{
    public Header()
    { }
}
