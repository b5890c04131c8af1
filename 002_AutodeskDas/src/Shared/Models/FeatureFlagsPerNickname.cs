/*
 * Holds two boolean feature switches, serialized under the keys OpenNetwork and Revit_RCW, plus a
 * name constant for the open-network flag.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models;

#pragma warning disable CA1724 // Type names should not match namespaces
#pragma warning disable SA1401 // Fields should be private

[JsonObject(MemberSerialization.OptIn)]
public class FeatureFlagsPerNickname
{
    public FeatureFlagsPerNickname()
    { }

    [JsonProperty(PropertyName = "OpenNetwork", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool OpenNetwork { get; init; }

    [JsonProperty(PropertyName = "Revit_RCW", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool Revit_RCW { get; init; }

    /// <summary>
    /// The constant is not serialized, because under opt-in serialization only the two properties
    /// carry JsonProperty.
    /// </summary>
    public static readonly string OpenNetworkName = "dasOpenNetwork";

    /// <summary>
    /// When per-nickname flags are applied, both switches default to off; otherwise both default to
    /// on.
    /// </summary>
    public static FeatureFlagsPerNickname GetDefaultFeatureFlags(bool applyFeatureFlagsPerNickname)
    {
        if (applyFeatureFlagsPerNickname)
        {
            return new FeatureFlagsPerNickname
            {
                OpenNetwork = false,
                Revit_RCW = false,
            };
        }
        return new FeatureFlagsPerNickname
        {
            OpenNetwork = true,
            Revit_RCW = true,
        };
    }
}
