/*
 * Carries a public key as exponent and modulus byte arrays; Json.NET writes them as base64 strings
 * and requires both when reading.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    [TypeConverter(typeof(FakeStringConverter))]
    public class PublicKey
    {
        /// <summary>
        /// Lets Json.NET create an empty instance and then fill the private setters.
        /// </summary>
        public PublicKey()
        {
        }

        public PublicKey(Byte[] exponent, Byte[] modulus)
        {
            this.Exponent = exponent;
            this.Modulus = modulus;
        }

        [JsonProperty(PropertyName = "Exponent", Required = Required.Always)]
        public Byte[] Exponent { get; private set; }

        [JsonProperty(PropertyName = "Modulus", Required = Required.Always)]
        public Byte[] Modulus { get; private set; }
    }
}
