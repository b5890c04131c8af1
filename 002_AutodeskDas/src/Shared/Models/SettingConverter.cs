using Autodesk.Das.Shared.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.Das.Shared.Models
{
	/// <summary>
	/// Picks the concrete ISetting from the JSON shape, because the interface itself cannot be
	/// instantiated.
	/// </summary>
	public class SettingConverter : CustomCreationConverter<ISetting>
	{
		public override ISetting Create(Type objectType)
		{
			// This function should never be reached.
			// However, if somehow ReadJson does not specify an object type and yet attempts to deserialize into an abstract scenario, the call will end up here.
			// Should that happen, this function is meant to create a default instance of the interface. But there is no sane way to do this.
			// Therefore, we ensure that this scenario never occurs in ReadJson and throw an exception in case we forgot to do so with a different piece of logic.
			throw new NotSupportedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Settings can come in two formats:
			// - Strings are directly converted.
			// - References are treated as objects composed of a trigger field 'url', and several others inherited from the Request definition.

			ISetting setting;
			// An object holding "url" becomes a UrlSetting, any other object a StringSetting
			// filled from its properties.
			if (reader.TokenType == JsonToken.StartObject)
			{
				JObject jo = JObject.Load(reader);
				if (jo.Property("url") != null)
				{
					setting = new UrlSetting();
					serializer.Populate(jo.CreateReader(), setting);
				}
				else
				{
					setting = new StringSetting();
					serializer.Populate(jo.CreateReader(), setting);
				}
			}
			else
			{
				// Any non-object token, such as a number or boolean, is turned into its string
				// form; a JSON null token gives a null setting.
				setting = reader.Value == null ? null : new StringSetting(reader.Value.ToString(), false);
			}
			return setting;
		}
	}
}
