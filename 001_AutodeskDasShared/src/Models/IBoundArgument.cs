/*
 * Declares a Resolve step, from token and value to another IBoundArgument, with converter-driven
 * JSON deserialization.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
    [JsonConverter(typeof(BoundArgumentCreationConverter))]
    public interface IBoundArgument
    {
        IBoundArgument Resolve(string token, string value);
    }
}
