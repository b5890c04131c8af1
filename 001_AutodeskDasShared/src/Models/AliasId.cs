/*
 * Parses and represents ids of the form owner.name+label. The owner may be left out and filled
 * from a default, and the label is required: either word characters or $LATEST. TryParse matches
 * the stricter pattern here, then hands the parts to the CompositeId constructor, which rebuilds
 * the string and checks it again. Parse wraps TryParse and throws InputFormatterException when it
 * fails. The JSON converter reads and writes the id as its string form.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models
{
    public class AliasIdConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return (objectType == typeof(AliasId));
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // A null token value yields null before any parsing; any other value is turned into a
            // string, so a non-matching string makes Parse throw.
            return reader.Value == null ? null : AliasId.Parse(reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    /// <summary>
    /// This class is used for parsing the id of App Bundle, Activity in DA.
    /// Example id would be "ownership.forgeId+alias_version" or
    /// "forgeId+alias_version". The alias_version has to have alias which could be $LATEST in this case.
    /// </summary>
    [JsonConverter(typeof(AliasIdConverter))]
    [TypeConverter(typeof(FakeStringConverter))]
    public class AliasId : CompositeId
    {
        /// <summary>
        /// Unlike the CompositeId pattern, here the label is mandatory and the name cannot be
        /// $LATEST: "o.app+prod" and "app+$LATEST" match, while "app" and "app!3" do not.
        /// </summary>
        public static readonly string MatchPattern = "^(?:(?<owner>[\\w]{1,40})\\.)?(?<id>[\\w]{1,40})\\+(?<label>\\$LATEST|[\\w]{1,40})$";
        private static Regex regex = new Regex(MatchPattern);

        public AliasId(string owner, string id, string label) : base(owner, id, label)
        {
        }

        public static AliasId Parse(string input) =>
            Parse(null, input);

        public static AliasId Parse(string defaultOwner, string input)
        {
            AliasId id;
            if (!TryParse(defaultOwner, input, out id))
            {
                throw new InputFormatterException(string.Format("Cannot parse {0}.", "id"));
            }
            return id;
        }

        public static bool TryParse(string defaultOwner, string input, out AliasId aid)
        {
            // A default owner over 40 characters fails at once, matching the 1-40 limit that the
            // pattern puts on a written owner.
            if (defaultOwner?.Length > 40)
            {
                aid = default;
                return false;
            }

            Match m = regex.Match(input);
            if (!m.Success)
            {
                aid = null;
                return false;
            }

            string owner = m.Groups["owner"]?.Value;
            // The group value is empty when no owner was written. For example, "app+prod" with
            // default "o" gives owner "o", while the same input with a null default fails.
            owner = string.IsNullOrEmpty(owner) ? defaultOwner : owner;
            if (owner == null)
            {
                aid = null;
                return false;
            }
            else
            {
                aid = new AliasId(owner, m.Groups["id"].Value, m.Groups["label"].Value);
            }

            return true;
        }
    }
}
