/*
 * Holds a public key as raw exponent and modulus byte arrays, both required in JSON, which
 * Newtonsoft writes as base64 strings; the empty constructor leaves both unset.
 */
using Autodesk.Das.Shared.Json;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models;

[JsonObject(MemberSerialization.OptIn)]
[TypeConverter(typeof(FakeStringConverter))]
public class PublicKey
{
    public PublicKey()
    { }

    public PublicKey(byte[] exponent, byte[] modulus)
    {
        Exponent = exponent;
        Modulus = modulus;
    }

    [JsonProperty(PropertyName = "Exponent", Required = Required.Always)]
    public byte[] Exponent { init; get; }

    [JsonProperty(PropertyName = "Modulus", Required = Required.Always)]
    public byte[] Modulus { init; get; }
}
