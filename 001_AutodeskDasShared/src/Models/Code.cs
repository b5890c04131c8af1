using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// A reusable base class representing the common properties of all code resource
    /// such as Engine, Activity, etc.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Code : ItemWithId<CompositeId>
    {
        public abstract Code Clone();

        /// <summary>
        /// An empty or null id gives a null Id. Any other text must parse as a CompositeId or an
        /// InputFormatterException is thrown.
        /// </summary>
        public Code(string id, string description, int? version) : base(string.IsNullOrEmpty(id) ? null : CompositeId.Parse(id))
        {
            Description = description;
            Version = version;
        }

        /// <summary>
        /// The description of code, like activity, engine etc.
        /// </summary>
        [JsonProperty(PropertyName = "description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; private set; }

        /// <summary>
        /// Code version. Set by backend code every time a new version of the same code is created.
        /// </summary>
        [JsonProperty(PropertyName = "version", NullValueHandling = NullValueHandling.Ignore)]
        [ReadOnly(true)]
        public int? Version { get; private set; }

        public void AddIdAndVersion(CompositeId id, int version)
        {
            AddId(id);
            AddVersion(version);
        }

        public void AddId(CompositeId id)
        {
            Id = id;
        }

        public void AddVersion(int version)
        {
            // The assertion only runs in debug builds; elsewhere an existing version is
            // overwritten.
            Debug.Assert(!Version.HasValue, "Version should be null prior to setting it.");
            Version = version;
        }

        public void EnsureIdAndVersionAreNull()
        {
            Id = null;
            Version = null;
        }

        /// <summary>
        /// For Validate Id and Version
        /// </summary>
        public void ValidateContainIdAndVersion(bool containId = false, bool containVersion = false)
        {
            // Throws when the presence of Version differs from the expectation. For example,
            // containVersion false with Version 3 gives "Version should be null."
            if (containVersion ^ Version.HasValue)
            {
                throw new ArgumentException("Version should" + (containVersion ? " not " : " ") + "be null.", nameof(Version).ToLower());
            }
            // Id is checked after Version, so when both are wrong only the version error is
            // reported.
            if (containId == (Id == null))
            {
                throw new ArgumentException("Id should" + (containId ? " not " : " ") + "be null.", nameof(Id).ToLower());
            }
        }
    }
}
