/*
 * Reads an unbound argument from JSON and picks its concrete type from the token's shape. An
 * object with a url key becomes an XrefTreeArgument, and an object with a value key or a bare
 * string becomes a StringArgument. Create is never reached because ReadJson is overridden.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Autodesk.Das.Shared.Models
{
    public class ArgumentConverter : CustomCreationConverter<IArgument>
    {
        public override IArgument Create(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IArgument result;
            if (reader.TokenType == JsonToken.StartObject)
            {
                var jobj = JObject.Load(reader);
                // url is checked first, so an object with both url and value becomes an
                // XrefTreeArgument, filled from the already-loaded object.
                if (jobj["url"] != null)
                {
                    result = new XrefTreeArgument();
                    serializer.Populate(jobj.CreateReader(), result);
                }
                else if (jobj["value"] != null)
                {
                    result = new StringArgument(jobj["value"].Value<string>());
                }
                else
                {
                    throw new JsonSerializationException("Expected XrefTreeArgument or StringArgument.");
                    
                }

            }
            else if (reader.TokenType == JsonToken.String)
            {
                result = new StringArgument(reader.Value.ToString());
            }
            else
            {
                throw new JsonSerializationException($"Expected object or string but got {reader.TokenType}.");
            }

            return result;
        }
    }
}
