/*
 * Reads a setting value into one of two ISetting shapes: an object with a url property becomes a
 * UrlSetting, which is a Request; any other object becomes a StringSetting; a bare scalar becomes
 * a StringSetting holding its text. Writing is left to Json.NET's default handling of the concrete
 * type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System;

namespace Autodesk.Das.Shared.Models
{
    public class SettingConverter : CustomCreationConverter<ISetting>
    {
        /// <summary>
        /// Not reached from the ReadJson below, which builds the concrete type itself.
        /// </summary>
        public override ISetting Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartObject)
            {
                // Buffering the whole object lets the url check look ahead before the type is
                // chosen.
                var jObj = JObject.Load(reader);
                // Only presence counts: {"url":null} still picks UrlSetting, while
                // {"value":"abc","isEnvironmentVariable":true} picks StringSetting.
                if (jObj.Property("url") != null)
                {
                    var urlSetting = new UrlSetting();
                    // Populate fills the pre-built instance through its private setters using this
                    // serializer's settings.
                    serializer.Populate(jObj.CreateReader(), urlSetting);

                    return urlSetting;
                }
                else
                {
                    var strSetting = new StringSetting();
                    serializer.Populate(jObj.CreateReader(), strSetting);

                    return strSetting;
                }
            }
            // Covers settings written as plain values, such as "x": "abc" or "x": 5, stored as
            // their string form; "x": null gives a null setting.
            return reader.Value == null ? null : new StringSetting(reader.Value.ToString());
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StringSetting : ISetting
    {
        public StringSetting(string v, bool isEnvironmentVariable = false)
        {
            this.Value = v;
            this.IsEnvironmentVariable = isEnvironmentVariable;
        }

        // for JSON deserialization
        internal StringSetting() { }

        [JsonProperty(PropertyName = "value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; private set; }

        [JsonProperty(PropertyName = "isEnvironmentVariable", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool IsEnvironmentVariable { get; private set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class UrlSetting : Request, ISetting
    {
        public UrlSetting(Uri url, Header headers, Verb verb) : base(url, headers, verb)
        {
        }

        // for JSON deserialization
        internal UrlSetting() : base(null, null, Verb.Get)
        {
        }
    }
}
