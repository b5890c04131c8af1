using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// A reusable base class representing the common properties of all code on engine resources
    /// such as Activity, etc.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class CodeOnEngine : Code
    {
        /// <summary>
        /// Engine, settings and the app bundle list are stored as passed, with no copying or
        /// validation.
        /// </summary>
        public CodeOnEngine(string id, string description, int? version, AliasId engine, IReadOnlyDictionary<Name, ISetting> settings, IReadOnlyList<AliasId> apps) : base(id, description, version)
        {
            // Because the engine property is marked Required.Always, JSON with no engine or a null
            // engine fails to deserialise.
            Engine = engine;
            Settings = settings;
            // Null settings or app bundle lists are left out of the JSON. Each bundle id is
            // written as its string form.
            AppBundles = apps;
        }

        /// <remarks>
        /// Required properties should always be serialized, even if they are null.
        /// </remarks>
        [JsonProperty(PropertyName = "engine", Required = Required.Always)]
        public AliasId Engine { get; private set; }

        /// <summary>
        /// A string array of alias ids of the appbundle resources. These are also serialized as
        /// strings. The ids can optionally contain a nickname that can be used to reference this
        /// specific resource while building a command line.
        /// </summary>
        [JsonProperty(PropertyName = "appbundles", NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyList<AliasId> AppBundles { get; private set; }

        /// <summary>
        /// All named settings of the resource. For example, a setting can hold a collection of arguments
        /// that should be used when instantiating a workitem.
        /// </summary>
        [JsonProperty(PropertyName = "settings", NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyDictionary<Name, ISetting> Settings { get; private set; }
    }
}
