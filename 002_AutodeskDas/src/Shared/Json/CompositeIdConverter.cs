using Autodesk.Das.Shared.Models;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Json;

/// <summary>
/// Reads and writes a CompositeId as its string form, such as "owner.name+alias".
/// </summary>
public class CompositeIdConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(CompositeId);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        return CompositeId.Parse((string)reader.Value!);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteValue(value!.ToString());
    }
}
