/*
 * Argument deserialized through BoundArgumentCreationConverter; Resolve takes a token and a value
 * and returns an IBoundArgument.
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
