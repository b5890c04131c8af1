/*
 * Describes a parameter as opt-in JSON: a required verb, an optional description and local name,
 * and three boolean switches.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models;

[JsonObject(MemberSerialization.OptIn)]
public class Parameter
{
    /// <summary>
    /// Only the verb, description and local name must be passed; the three switches default to
    /// false.
    /// </summary>
    public Parameter(Verb verb, string description, string localName, bool required = false, bool zip = false, bool onDemand = false)
    {
        Verb = verb;
        Required = required;
        Description = description;
        Zip = zip;
        OnDemand = onDemand;
        LocalName = localName;
    }

    /// <summary>
    /// DefaultValueHandling.Include writes zip, ondemand and required even when false, so these
    /// three keys always appear in the output.
    /// </summary>
    [JsonProperty(PropertyName = "zip", Required = Newtonsoft.Json.Required.Default, DefaultValueHandling = DefaultValueHandling.Include)]
    [DefaultValue(false)]
    public bool Zip { get; init; }

    [JsonProperty(PropertyName = "ondemand", Required = Newtonsoft.Json.Required.Default, DefaultValueHandling = DefaultValueHandling.Include)]
    [DefaultValue(false)]
    public bool OnDemand { get; init; }

    /// <summary>
    /// Verb must be present and non-null when reading or writing; a null description or local name
    /// is simply left out.
    /// </summary>
    [JsonProperty(PropertyName = "verb", Required = Newtonsoft.Json.Required.Always)]
    public Verb Verb { get; init; }

    [JsonProperty(PropertyName = "description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Description { get; init; }

    [JsonProperty(PropertyName = "required", Required = Newtonsoft.Json.Required.Default, DefaultValueHandling = DefaultValueHandling.Include)]
    [DefaultValue(false)]
    public bool Required { get; init; }

    // This is the local name of the file. For instance if remote name is index.html
    // here local name could be localIndex.html
    [JsonProperty(PropertyName = "localName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string LocalName { get; init; }
}
