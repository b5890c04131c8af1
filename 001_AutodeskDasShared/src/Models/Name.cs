/*
 * Wraps a string that must be 1 to 40 word characters, checked once at construction, so every Name
 * holds a non-null value. Implicit conversions let code pass plain strings where a Name is
 * expected and back, and equality and hashing go by the wrapped text.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models
{
    /// <summary> A safe identifier suitable for various purposes.</summary>
    public static class NameHelper
    {
        public static bool Contains(this IEnumerable<Name> col, string value) => col.Any(i => i == value);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Name
    {
        /// <summary>
        /// \w also admits Unicode letters, digits and underscore; \z anchors at the very end, so
        /// "ab\n" fails where $ would let it pass.
        /// </summary>
        private static readonly string MatchPattern = @"^[\w]{1,40}\z";
        private static Regex regex = new Regex(MatchPattern);
        private string value;

        public Name(string input)
        {
            Match match = regex.Match(input);
            if (!match.Success)
            {
                // The message reads "Cannot parse name."; the empty string lands here because the
                // pattern needs at least one character.
                throw new InputFormatterException(string.Format("Cannot parse {0}.", nameof(Name).ToLower()));
            }

            this.value = input;
        }

        /// <summary>
        /// A null string maps to a null Name instead of reaching the constructor.
        /// </summary>
        public static implicit operator Name(string input) => input != null ? new Name(input) : null;
        public static implicit operator string(Name name) => name?.value;

        public override int GetHashCode() => value?.GetHashCode() ?? 0;
        public override string ToString() => value?.ToString();
        /// <summary>
        /// Ordinal string comparison; a null argument gives false because the wrapped value is
        /// never null.
        /// </summary>
        public bool Equals(Name name) => this.value == name?.value;

        // For System.Collections.Generic.Dictionary
        // For "case in" pattern matching
        public override bool Equals(object obj) => Equals(obj as Name);
    }
}
