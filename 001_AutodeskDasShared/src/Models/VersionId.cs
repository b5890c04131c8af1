/*
 * Parses and represents ids of the form owner.name!version, with a mandatory integer version. The
 * owner is filled from a default when it is left out. TryParse uses a stricter pattern than
 * CompositeId and hands the parts to the version constructor, which checks the rebuilt string
 * again. Parse throws InputFormatterException when TryParse fails. The JSON converter maps a null
 * token to null and otherwise parses the string value.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models
{
    public class VersionIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(VersionId));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : VersionId.Parse(null, (string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    /// <summary>
    /// This class is used for parsing the id of Engine in DA. Example id would be
    /// "ownership.forgeId!version". The version should be a number.
    /// </summary>
    [JsonConverter(typeof(VersionIdConverter))]
    public class VersionId : CompositeId
    {
        /// <summary>
        /// The version suffix is required and the name cannot be $LATEST, so "app+prod" and "app"
        /// fail.
        /// </summary>
        public static readonly string MatchPattern = "^(?:(?<owner>[\\w]{1,40})\\.)?(?<id>[\\w]{1,40})\\!(?<version>[\\d]{1,40})$";
        private static Regex regex = new Regex(MatchPattern);

        public VersionId(string owner, string id, int version) : base(owner, id, version)
        {
        }

        /// <summary>
        /// Label always holds an int's text here, set by the base version constructor, so parsing
        /// it back succeeds.
        /// </summary>
        public int Version => Int32.Parse(this.Label);

        public static VersionId Parse(string defaultOwner, string input)
        {
            VersionId id;
            if (!TryParse(defaultOwner, input, out id))
            {
                throw new InputFormatterException(string.Format("Cannot parse {0}.", "id"));
            }
            return id;
        }

        public static bool TryParse(string defaultOwner, string input, out VersionId versionId)
        {
            // A longer owner could not pass the 40-character owner group when the base constructor
            // rechecks the id.
            if (defaultOwner?.Length > 40)
            {
                versionId = default;
                return false;
            }

            Match m = regex.Match(input);
            if (!m.Success)
            {
                versionId = null;
                return false;
            }

            string owner = m.Groups["owner"]?.Value;
            // For example, "eng!2" with default "o" gives "o.eng!2", while the same input with a
            // null default fails.
            owner = string.IsNullOrEmpty(owner) ? defaultOwner : owner;
            // More digits than an int holds pass the pattern but are no version.
            if (owner == null || !Int32.TryParse(m.Groups["version"].Value, out int version))
            {
                versionId = null;
                return false;
            }
            else
            {
                versionId = new VersionId(owner, m.Groups["id"].Value, version);
            }

            return true;
        }

        public static VersionId Parse(string input) => Parse(null, input);
    }
}
