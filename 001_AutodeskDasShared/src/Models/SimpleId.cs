/*
 * Represents ids that are a bare name or $LATEST, with no owner and no suffix. TryParse checks the
 * input against its own narrower pattern and builds the id through the private constructor, which
 * also passes it through CompositeId validation. The JSON converter reads and writes the id as a
 * string. The type converter marks string conversion as available, while its conversion methods
 * throw.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models
{
    public class SimpleIdConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return (objectType == typeof(SimpleId));
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // A null token value gives null, because TryParse treats null input as success with no
            // id.
            return SimpleId.Parse(reader.Value?.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    /// <summary>
    /// This is a fake string converter. When we use the model, we will not use the
    /// default string converter to change the format of the id.
    /// </summary>
    public class FakeStringConverter : TypeConverter
    {
        /// <summary>
        /// Only string is reported as a convertible target and, below, as a source; the actual
        /// conversion methods throw.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            throw new NotImplementedException("This operation should never be called. IdModelBinder should be used instead.");
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            throw new NotImplementedException("This operation should never be called. IdModelBinder should be used instead.");
        }
    }

    /// <summary>
    /// For resources without any owner.
    /// </summary>
    [JsonConverter(typeof(SimpleIdConverter))]
    [TypeConverter(typeof(FakeStringConverter))]
    public class SimpleId : CompositeId
    {
        /// <summary>
        /// The pattern is anchored to the whole input, so "o.app" or "app+prod" fail even though
        /// the CompositeId pattern would accept them.
        /// </summary>
        public static readonly string MatchPattern = "^(?<id>\\$LATEST|[\\w]{1,40})$";
        private static Regex regex = new Regex(MatchPattern);

        /// <summary>
        /// The constructor is private, so instances come only from TryParse. Owner and label are
        /// null, which makes ToString return the bare name.
        /// </summary>
        private SimpleId(string id) : base(null, id, null)
        {
        }

        public static SimpleId Parse(string input)
        {
            SimpleId id;
            if (!TryParse(input, out id))
            {
                throw new InputFormatterException(string.Format("Cannot parse {0}.", "id"));
            }
            return id;
        }

        public static bool TryParse(string input, out SimpleId sid)
        {
            sid = null;
            // Null, empty or whitespace input succeeds with a null id, so Parse returns null.
            if (string.IsNullOrWhiteSpace(input))
            {
                return true;
            }

            Match m = regex.Match(input);
            if (!m.Success)
            {
                return false;
            }

            sid = new SimpleId(m.Groups["id"].Value);

            return true;
        }
    }
}
