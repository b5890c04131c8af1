/*
 * Provides SimpleId, an id that is only a name of 1 to 40 word characters or $LATEST, with no
 * owner or label, plus its JSON converter. Instances come only from Parse or TryParse, since the
 * constructor is private, and the base constructor re-checks the result. FakeStringConverter,
 * attached to AliasId, SimpleId and PublicKey, reports that they convert to and from string but
 * refuses every actual conversion.
 */
using Autodesk.Das.Shared.Json;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models;

[JsonConverter(typeof(SimpleIdConverter))]
[TypeConverter(typeof(FakeStringConverter))]
public class SimpleId : CompositeId
{
    private SimpleId(string id)
        : base(null, id, null)
    {
    }

    /// <summary>
    /// Hides CompositeId.MatchPattern; the base constructor still checks with its own pattern.
    /// </summary>
    public new static readonly string MatchPattern = "^(?<id>\\$LATEST|[\\w]{1,40})$";
    private static Regex regex = new(MatchPattern);

    public static new SimpleId Parse(string input)
    {
        if (!TryParse(input, out SimpleId? sid))
        {
            throw new InputFormatterException("Cannot parse id.");
        }
        return sid!;
    }

    public static bool TryParse(string input, out SimpleId? sid)
    {
        sid = null;

        // Blank input succeeds with a null result, so Parse returns null here too.
        if (string.IsNullOrWhiteSpace(input))
        {
            return true;
        }

        var match = regex.Match(input);

        if (!match.Success)
        {
            return false;
        }

        sid = new SimpleId(match.Groups["id"].Value);

        return true;
    }
}

public class SimpleIdConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(SimpleId);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Expects a JSON string token whose text matches the pattern, or Parse throws.
        return SimpleId.Parse((string)reader.Value!);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteValue(value!.ToString());
    }
}

public class FakeStringConverter : TypeConverter
{
    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        return destinationType == typeof(string);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type? sourceType)
    {
        return sourceType == typeof(string);
    }

    public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
        // Both conversion methods throw NotImplementedException, while the CanConvert checks
        // return true for string.
        throw new NotImplementedException("This operation should never be called. IdModelBinder should be used instead.");
    }

    public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        throw new NotImplementedException("This operation should never be called. IdModelBinder should be used instead.");
    }
}
