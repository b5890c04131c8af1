/*
 * Parses, formats and compares resource ids written as a name, optionally prefixed by an owner and
 * a dot and suffixed by +alias or !version. Both constructors rebuild the string through ToString
 * and match it against the pattern. So every instance, including those of the subclasses that call
 * them, is one that could be parsed back. TryParse splits a match into parts and picks the
 * constructor by whether a version was written. The JSON converter stores the id as its string
 * form.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models
{
    public class CompositeIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(CompositeId));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token reaches TryParse as null, which yields a null id without throwing.
            return CompositeId.Parse(reader.Value?.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    /// <summary>
    /// This is a common composite id class.
    /// Support parsing id in "owner.id+alias" and "owner.id!version" format.
    /// </summary>
    [JsonConverter(typeof(CompositeIdConverter))]
    public class CompositeId
    {
        /// <summary>
        /// Owner and id are 1-40 word characters, and id may also be $LATEST. The optional suffix
        /// is either + followed by a word or $LATEST, or ! followed by 1-40 digits.
        /// </summary>
        public static readonly string MatchPattern = "^(?:(?<owner>[\\w]{1,40})\\.)?(?<id>\\$LATEST|[\\w]{1,40})((?:\\+(?<alias>\\$LATEST|[\\w]{1,40}))|(?:\\!(?<version>[\\d]{1,40})))?$";
        private static Regex regex = new Regex(MatchPattern);

        public CompositeId(string owner, string id, string label)
        {
            Owner = owner;
            this.Name = id;
            Label = label;
            // Delimiter must be set before validating, since ToString reads it. With a null label
            // ToString omits the suffix, so "o.app" alone is valid.
            Delimiter = "+";

            // Validate
            Match m = regex.Match(this.ToString());
            if (!m.Success)
            {
                throw new InputFormatterException(string.Format("Cannot parse {0}.", "id"));
            }
        }

        public CompositeId(string owner, string id, int version)
        {
            Owner = owner;
            this.Name = id;
            // A negative version formats as, for example, "-1", which the digits-only group
            // rejects, so the constructor throws.
            Label = version.ToString();
            Delimiter = "!";

            // Validate
            Match m = regex.Match(this.ToString());
            if (!m.Success)
            {
                throw new InputFormatterException(string.Format("Cannot parse {0}.", "id"));
            }
        }
        public string Owner { private set; get; }
        public string Name { private set; get; }
        public string Label { private set; get; }
        /// <summary>
        /// Delimiter can only be + or !
        /// </summary>
        private string Delimiter { set; get; }

        public static CompositeId Parse(string input)
        {
            CompositeId id;
            if (!TryParse(input, out id))
            {
                throw new InputFormatterException(string.Format("Cannot parse {0}.", "id"));
            }
            return id;
        }

        public static bool TryParse(string input, out CompositeId cid)
        {
            cid = null;
            // Null, empty or whitespace input counts as success with a null id, so Parse returns
            // null rather than throwing.
            if (string.IsNullOrWhiteSpace(input))
            {
                return true;
            }

            Match m = regex.Match(input);
            if (!m.Success)
            {
                return false;
            }

            string owner = m.Groups["owner"]?.Value;
            // Groups that took no part in the match have an empty Value, so emptiness is turned
            // into null to mean absent.
            owner = string.IsNullOrEmpty(owner) ? null : owner;
            string alias = m.Groups["alias"]?.Value;
            alias = string.IsNullOrEmpty(alias) ? null : alias;
            string version = m.Groups["version"]?.Value;
            version = string.IsNullOrEmpty(version) ? null : version;

            Debug.Assert(alias == null || version == null, "We should not have both alias and version.");
            if (version != null)
            {
                // More digits than an int holds pass the pattern but are no version.
                if (!int.TryParse(version, out int versionNumber))
                {
                    return false;
                }
                cid = new CompositeId(owner, m.Groups["id"].Value, versionNumber);
            }
            else
            {
                cid = new CompositeId(owner, m.Groups["id"].Value, alias);
            }

            return true;
        }

        /// <summary>
        /// For example, owner "o", name "app", label "3" and delimiter "!" give "o.app!3". A null
        /// owner drops the prefix.
        /// </summary>
        public sealed override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Owner != null)
            {
                sb.Append(Owner);
                sb.Append(".");
            }
            sb.Append(this.Name);
            if (this.Label != null)
            {
                sb.Append(Delimiter);
                sb.Append(Label);
            }
            return sb.ToString();
        }
        /// <summary>
        /// The delimiter is compared too, so "o.app+1" and "o.app!1" are different ids.
        /// </summary>
        public bool Equals(CompositeId obj) =>
            obj != null &&
            this.Owner == obj.Owner && this.Name == obj.Name &&
            this.Label == obj.Label && this.Delimiter == obj.Delimiter;
        public sealed override bool Equals(object obj) => Equals(obj as CompositeId);
        public sealed override int GetHashCode() => this.Owner?.GetHashCode() ?? Name?.GetHashCode() ?? Label?.GetHashCode() ?? Delimiter?.GetHashCode() ?? 0;
    }
}
