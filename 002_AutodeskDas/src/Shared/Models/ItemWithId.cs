/*
 * Generic base carrying an id that is serialized as "id" and omitted when null; ValidateIdIsNull
 * rejects a set id with an ArgumentException that names the "id" parameter.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models;

public class ItemWithId<T>
{
    public const string IdProperty = "id";

    public ItemWithId(T id)
    {
        Id = id;
    }

    [JsonProperty(PropertyName = IdProperty, Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public virtual T Id { get; set; }

    public void ValidateIdIsNull()
    {
        if (Id != null)
        {
            throw new ArgumentException($"{nameof(Id)} should be null.", nameof(Id).ToLower());
        }
    }
}
