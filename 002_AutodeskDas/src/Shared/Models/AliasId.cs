/*
 * Parses and holds identifiers of the form owner.id+label, where the owner may come from a
 * caller-supplied default and the label is a word or $LATEST. TryParse matches the local pattern
 * and fills in the owner, then builds the object through CompositeId, whose constructor
 * re-validates the rebuilt string against the base pattern. AliasIdConverter reads and writes the
 * same text form in JSON.
 */
using Autodesk.Das.Shared.Json;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models;

[JsonConverter(typeof(AliasIdConverter))]
[TypeConverter(typeof(FakeStringConverter))]
public class AliasId : CompositeId
{
    public static readonly string Multiple = "multiple";

    public AliasId(string owner, string id, string label)
        : base(owner, id, label) { }

    public static readonly string MatchPattern = "^(?:(?<owner>[\\w]{1,40})\\.)?(?<id>[\\w]{1,40})\\+(?<label>\\$LATEST|[\\w]{1,40})$";
    private static Regex regex = new(MatchPattern);

    public static AliasId Parse(string input)
    {
        // Passes no default owner, so input without an owner part fails and throws; the JSON
        // converter goes through here.
        return Parse(null!, input);
    }

    public static AliasId Parse(string defaultOwner, string input)
    {
        if (!TryParse(defaultOwner, input, out AliasId? aid))
        {
            throw new InputFormatterException("Cannot parse id.");
        }
        return aid!;
    }

    public static bool TryParse(string defaultOwner, string input, out AliasId? aid)
    {
        aid = null;
        // Blank input counts as success with a null result, so Parse returns null for it rather
        // than throwing.
        if (string.IsNullOrWhiteSpace(input))
        {
            return true;
        }

        // A default owner with non-word characters passes this length check but makes the base
        // constructor throw InputFormatterException instead of returning false.
        if (defaultOwner?.Length > 40)
        {
            return false;
        }

        var match = regex.Match(input);

        if (!match.Success)
        {
            return false;
        }

        var owner = match.Groups["owner"]?.Value;
        // Example: "me.app+prod" keeps owner me, while "app+prod" with default owner team becomes
        // team.app+prod.
        owner = string.IsNullOrEmpty(owner) ? defaultOwner : owner;

        if (owner == null)
        {
            return false;
        }

        aid = new AliasId(owner, match.Groups["id"].Value, match.Groups["label"].Value);

        return true;
    }

    public bool IsMultiple()
    {
        return Multiple.Equals(Label);
    }
}

public class AliasIdConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(AliasId);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        return AliasId.Parse((string)reader.Value!);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteValue(value!.ToString());
    }
}
