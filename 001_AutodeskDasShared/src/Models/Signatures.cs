using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;

namespace Autodesk.Das.Shared.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct SignedUrl
    {
        [JsonProperty(PropertyName = "url", Required = Required.Always)]
        public string Url;

        [JsonProperty(PropertyName = "signature", Required = Required.Always)]
        public string Signature;

        /// <summary>
        /// Returns Url only if Signature is a valid RSA PKCS#1 SHA-256 signature over it. Otherwise
        /// it throws ArgumentException. A Signature that is not valid base64 throws
        /// FormatException.
        /// </summary>
        public Uri GetVerifiedUri(RSA csp)
        {
            // BaseUrls are signed with the Unicode/ASCII byte encoding,
            // unlike the Root of Trust public key hash, which is signed with UTF-8.
            var bytes = Encoding.Unicode.GetBytes(Url.ToString());
            var signedBytes = Convert.FromBase64String(Signature);
            var verified = csp.VerifyData(bytes, signedBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            if (!verified)
            {
                throw new ArgumentException($"Invalid signature for {Url}.", "Signatures.BaseUrls");
            }

            return new Uri(Url);
        }
    }

    // aka WorkItemSignatures
    [JsonObject(MemberSerialization.OptIn)]
    public class WorkItemSignatures
    {
        /// <summary>
        /// The work item is signed for this activity)
        /// </summary>
        [JsonProperty(PropertyName = "activityId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ActivityId { get; private set; }

        /// <summary> A collection of the base Urls allowed for the work item.</summary>
        [JsonProperty(PropertyName = "baseUrls", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyCollection<SignedUrl> BaseUrls { get; private set; }

        /// <summary> Base uri cannot have different host names. </summary>
        public ISet<Uri> GetVerifiedUrls(RSA csp)
        {
            // Equal URIs collapse to one entry. A null or empty BaseUrls yields an empty set.
            var urls = new HashSet<Uri>();
            if (BaseUrls != null)
            {
                foreach (var url in BaseUrls)
                {
                    // One invalid signature throws and aborts the whole call, so a partially
                    // verified set is never returned.
                    urls.Add(url.GetVerifiedUri(csp));
                }
            }
            return urls;
        }
    }
}
