using Newtonsoft.Json;
using System;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// A reusable base class representing an item that has an id.
    /// </summary>
    public class ItemWithId<T>
    {
        /// <summary>
        /// A shared JSON name for the id, so subclasses and callers use the same key. A null Id is
        /// left out of the JSON.
        /// </summary>
        public const string IdProperty = "id";

        public ItemWithId(T id)
        {
            Id = id;
        }

        /// <summary>
        ///  An unique id. This is a required property. However since the
        ///  id is usually formatted as a alias_idd instead of "id",
        ///  providing getter or setter for the Id may cause problems.
        /// </summary>
        [JsonProperty(PropertyName = IdProperty, NullValueHandling = NullValueHandling.Ignore)]
        public virtual T Id { set; get; }

        /// <summary>
        /// For Validate Id
        /// </summary>
        public void ValidateIdIsNull()
        {
            // Throws with parameter name "id" when an id is already present.
            if (Id != null)
            {
                throw new ArgumentException("Id should be null.", nameof(Id).ToLower());
            }
        }
    }
}
