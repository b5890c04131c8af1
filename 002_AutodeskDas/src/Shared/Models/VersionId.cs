/*
 * Parses and holds versioned ids of the form owner.id!version, with the owner optionally taken
 * from a default and the version held as an int. TryParse matches the local pattern, resolves the
 * owner and converts the digits, then builds through CompositeId, which re-validates the rendered
 * text. VersionIdConverter passes no default owner, so JSON values must name their owner.
 */
using Autodesk.Das.Shared.Json;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models;

[JsonConverter(typeof(VersionIdConverter))]
public class VersionId : CompositeId
{
    public VersionId(string owner, string id, int version)
        : base(owner, id, version) { }

    /// <summary>
    /// Reads the version back from the label text, which the base constructor stored from the int.
    /// </summary>
    public int Version => int.Parse(Label!);

    public static VersionId Parse(string defaultOwner, string input)
    {
        if (!TryParse(defaultOwner, input, out VersionId? versionId))
        {
            throw new InputFormatterException("Cannot parse id.");
        }
        return versionId!;
    }

    public static bool TryParse(string defaultOwner, string input, out VersionId? versionId)
    {
        versionId = null;
        if (string.IsNullOrWhiteSpace(input))
        {
            return true;
        }

        // A default owner with non-word characters passes this check but makes the base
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
        // Example: "me.app!007" gives owner me and version 7, so ToString yields "me.app!7";
        // "app!3" with default owner team gives team.app!3.
        owner = string.IsNullOrEmpty(owner) ? defaultOwner : owner;

        // Up to 40 digits pass the pattern, but anything beyond int range is no version.
        if (owner == null || !int.TryParse(match.Groups["version"].Value, out int version))
        {
            return false;
        }

        versionId = new VersionId(owner, match.Groups["id"].Value, version);

        return true;
    }

    public static VersionId Parse(string input)
    {
        return Parse(null!, input);
    }

    public static readonly string MatchPattern = "^(?:(?<owner>[\\w]{1,40})\\.)?(?<id>[\\w]{1,40})\\!(?<version>[\\d]{1,40})$";
    private static Regex regex = new(MatchPattern);
}

public class VersionIdConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(VersionId);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        return VersionId.Parse(null!, (string)reader.Value!);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteValue(value!.ToString());
    }
}
