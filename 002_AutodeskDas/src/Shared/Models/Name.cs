/*
 * Wraps a name of 1 to 40 word characters that is validated on construction, with implicit
 * conversions to and from string and value-based equality; NameHelper searches a collection by
 * plain string.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Autodesk.Das.Shared.Models;

[JsonObject(MemberSerialization.OptIn)]
public class Name
{
    private string value;

    public Name(string input)
    {
        if (!regex.Match(input).Success)
        {
            throw new InputFormatterException("Cannot parse " + nameof(Name).ToLower() + ".");
        }

        value = input;
    }

    public static implicit operator Name(string input)
    {
        // Null converts to a null Name, and any other string that fails the pattern throws
        // InputFormatterException.
        if (input != null)
        {
            return new Name(input);
        }
        return null!;
    }

    /// <summary>
    /// \z anchors at the true end of input, so a trailing newline is rejected where $ would accept
    /// it.
    /// </summary>
    private static readonly string MatchPattern = "^[\\w]{1,40}\\z";
    private static Regex regex = new(MatchPattern);

    public static implicit operator string(Name name)
    {
        if (name == null)
        {
            return null!;
        }
        return name.value;
    }

    public override int GetHashCode()
    {
        return value?.GetHashCode() ?? 0;
    }

    public override string ToString()
    {
        return value?.ToString()!;
    }

    public bool Equals(Name name)
    {
        return value == name?.value;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Name);
    }
}

public static class NameHelper
{
    public static bool Contains(this IEnumerable<Name> col, string value)
    {
        return col.Any(i => (string)i == value);
    }
}
