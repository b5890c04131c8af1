/*
 * Reads a bound argument from JSON. An object with a url property becomes a BoundXrefTreeArgument
 * filled from that object, and any other token is kept as text in a StringArgument.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Autodesk.Das.Shared.Models
{
    public class BoundArgumentCreationConverter : CustomCreationConverter<IBoundArgument>
    {
        public override IBoundArgument Create(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IBoundArgument result;
            if (reader.TokenType == JsonToken.StartObject)
            {
                var jobj = JObject.Load(reader);
                if (jobj.Property("url") != null)
                {
                    result = new BoundXrefTreeArgument();
                    serializer.Populate(jobj.CreateReader(), result);
                }
                else
                {
                    // An object without url is not rejected; its whole JSON text, as
                    // JObject.ToString formats it, becomes the string value.
                    result = new StringArgument(jobj.ToString());
                }
            }
            else
            {
                // Other tokens keep their text; a JSON null gives a null argument.
                result = reader.Value == null ? null : new StringArgument(reader.Value.ToString());
            }

            return result;
        }
    }
}
