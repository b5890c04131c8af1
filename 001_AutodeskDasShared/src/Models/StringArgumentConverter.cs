/*
 * Writes a StringArgument as its bare Value, so new StringArgument("a") serializes as "a" rather
 * than as an object with a value key.
 */
using System;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
    public class StringArgumentConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null Value is written as JSON null.
            writer.WriteValue(((StringArgument)value).Value);
            writer.Flush();
        }
    }
}
