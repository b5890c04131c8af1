/*
 * Represents an identifier made of an optional owner, a name and an optional label, joined as
 * owner.name+label or owner.name!version, and parses it from text. Both constructors render the
 * parts with ToString and run the result through MatchAndCheck, so every instance satisfies the
 * pattern and the 40-character part limits. TryParse uses the same matcher and picks the version
 * constructor when a !digits suffix is present, and the label constructor otherwise. Equality and
 * hashing cover all four parts, including the private delimiter.
 */
using Autodesk.Das.Shared.Json;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;
using System.Text;
using System.Text.RegularExpressions;

#pragma warning disable CA1724 // Type names should not match namespaces
#pragma warning disable SA1401 // Fields should be private

namespace Autodesk.Das.Shared.Models;

[JsonConverter(typeof(CompositeIdConverter))]
public class CompositeId
{
    public CompositeId(string? owner, string id, string? label)
    {
        Owner = owner;
        Name = id;
        Label = label;
        // The delimiter is set even when the label is null; ToString then leaves it out, but
        // Equals still compares it.
        Delimiter = "+";

        if (!Check(this.ToString()!))
        {
            throw new InputFormatterException("Cannot parse id.");
        }
    }

    public CompositeId(string? owner, string id, int version)
    {
        Owner = owner;
        Name = id;
        // Label keeps the decimal text of the int, so a parsed 007 is rendered as 7.
        Label = version.ToString();
        Delimiter = "!";

        if (!Check(this.ToString()!))
        {
            throw new InputFormatterException("Cannot parse id.");
        }
    }

    public string? Owner { get; init; }

    public string Name { get; init; }

    public string? Label { get; init; }

    private string? Delimiter { get; init; }

    /// <summary>
    /// Id may also be $LATEST, and the suffix is either +alias or !digits, never both; part lengths
    /// are not bounded here but are checked after matching.
    /// </summary>
    public static readonly string MatchPattern = "^(?:(?<owner>[\\w]+)\\.)?(?<id>\\$LATEST|[\\w]+)((?:\\+(?<alias>\\$LATEST|[\\w]+))|(?:\\!(?<version>[\\d]+)))?$";
    private static Regex regex = new(MatchPattern);
    private static int ownerLengthLimit = 40;
    private static int idLengthLimit = 40;
    private static int aliasLengthLimit = 40;
    private static int versionLengthLimit = 40;

    public static CompositeId Parse(string input)
    {
        if (!TryParse(input, out CompositeId? cid))
        {
            throw new InputFormatterException("Cannot parse id.");
        }
        return cid!;
    }

    public static bool Check(string input)
    {
        return MatchAndCheck(input, out _, out _, out _, out _);
    }

    public static bool MatchAndCheck(string input, out string? id, out string? owner, out string? alias, out string? version)
    {
        owner = null;
        alias = null;
        version = null;
        id = null;

        var match = regex.Match(input);

        if (!match.Success)
        {
            return false;
        }

        // Unmatched optional groups yield an empty string, which passes the length checks and is
        // then turned into null.
        owner = match.Groups["owner"]?.Value;

        // Over-long parts throw instead of returning false, so Check and TryParse can raise
        // InputFormatterException rather than report failure.
        if (owner.Length > ownerLengthLimit)
        {
            throw new InputFormatterException($"Owner length is disallowed to be longer than {ownerLengthLimit} characters");
        }

        owner = string.IsNullOrEmpty(owner) ? null : owner;

        alias = match.Groups["alias"]?.Value;

        if (alias.Length > aliasLengthLimit)
        {
            throw new InputFormatterException($"Alias length is disallowed to be longer than {aliasLengthLimit} characters");
        }

        alias = string.IsNullOrEmpty(alias) ? null : alias;

        version = match.Groups["version"]?.Value;

        if (version.Length > versionLengthLimit)
        {
            throw new InputFormatterException($"Version length is disallowed to be longer than {versionLengthLimit} characters");
        }

        version = string.IsNullOrEmpty(version) ? null : version;

        id = match.Groups["id"].Value;

        if (id.Length > idLengthLimit)
        {
            throw new InputFormatterException($"Id length is disallowed to be longer than {idLengthLimit} characters");
        }

        return true;
    }

    public static bool TryParse(string input, out CompositeId? cid)
    {
        cid = null;

        // Blank input reports success with cid left null, so Parse returns null for it.
        if (string.IsNullOrWhiteSpace(input))
        {
            return true;
        }

        // Example: "me.app+prod" yields owner me, id app and alias prod, while "app!3" yields no
        // owner and version 3, built with the ! delimiter.
        if (!MatchAndCheck(input, out var id, out string? owner, out string? alias, out string? version))
        {
            return false;
        }

        if (version != null)
        {
            // More digits than int holds pass the pattern but are no version.
            if (!int.TryParse(version, out int versionNumber))
            {
                return false;
            }
            cid = new CompositeId(owner, id!, versionNumber);
        }
        else
        {
            cid = new CompositeId(owner, id!, alias);
        }

        return true;
    }

    public sealed override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        if (Owner != null)
        {
            sb.Append(Owner);
            sb.Append(".");
        }

        sb.Append(Name);

        if (Label != null)
        {
            sb.Append(Delimiter);
            sb.Append(Label);
        }

        return sb.ToString();
    }

    public bool Equals(CompositeId? obj)
    {
        return obj is not null && Owner == obj.Owner && Name == obj.Name && Label == obj.Label && Delimiter == obj.Delimiter;
    }

    public sealed override bool Equals(object? obj)
    {
        return Equals(obj as CompositeId);
    }

    public sealed override int GetHashCode()
    {
        // Uses the hash of the first non-null part among Owner, Name, Label and Delimiter; equal
        // ids share every part, so they hash alike.
        return Owner?.GetHashCode()
            ?? Name?.GetHashCode()
            ?? Label?.GetHashCode()
            ?? Delimiter?.GetHashCode()
            ?? 0;
    }
}
