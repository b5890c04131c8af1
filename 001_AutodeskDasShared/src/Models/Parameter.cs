using Newtonsoft.Json;
using System.ComponentModel;
using System.Security;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// Describes one argument of an activity and how the worker obtains its value.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Parameter
    {

        /// <summary>
        /// Construct a Parameter with specified grammar.
        /// </summary>
        /// <param name="verb">Get, Post or Put.</param>
        /// <param name="description">Short description for the parameter.</param>
        /// <param name="localName">
        /// Local argument name that triggers the substitution of the parameter.
        /// </param>
        /// <param name="required">True if former argument name is required.</param>
        /// <param name="zip">True if the argument value is zipped.</param>
        /// <param name="onDemand">True if to be downloaded by the worker process.</param>
        public Parameter(Verb verb, string description, string localName, bool required = false, bool zip = false, bool onDemand = false)
        {
            this.Verb = verb;
            this.Required = required;
            this.Description = description;
            this.Zip = zip;
            this.OnDemand = onDemand;
            this.LocalName = localName;
        }

        // Default serializes default Value of type to the serialized content,
        // for Zip: false
        // for OnDemand: false
        // for Required: false
        [JsonProperty(PropertyName = "zip", Required = Newtonsoft.Json.Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool Zip { get; private set; }

        [JsonProperty(PropertyName = "ondemand", Required = Newtonsoft.Json.Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool OnDemand { get; private set; }

        /// <summary>
        /// Verb is the only field that must be present. Everything else is optional.
        /// </summary>
        [JsonProperty(PropertyName = "verb", Required = Newtonsoft.Json.Required.Always)]
        public Verb Verb { get; private set; }

        [JsonProperty(PropertyName = "description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; private set; }

        /// <summary>
        /// Written only when true, like Zip and OnDemand.
        /// </summary>
        [JsonProperty(PropertyName = "required", Required = Newtonsoft.Json.Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(false)]
        public bool Required { get; private set; }

        /// <summary>
        /// The local filename.
        /// If <see cref="Verb"/> is <see cref="PUT"/>, the <see cref="LocalName" />
        /// value needs to match the parameter value, and represents the name of the file
        /// that is uploaded.
        /// </summary>
        [JsonProperty(PropertyName = "localName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LocalName { get; private set; }
    }
}
