/*
 * Pairs a URL string with a Base64 RSA signature, and gives back a Uri only after the signature
 * verifies against the supplied key.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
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

		public Uri GetVerifiedUri(RSA csp)
		{
			// The signed bytes are the URL text in UTF-16, checked with SHA-256 and PKCS#1
			// padding. Malformed Base64 throws FormatException, and a failed check throws
			// ArgumentException naming Signatures.BaseUrls.
			byte[] verifiableUrl = Encoding.Unicode.GetBytes(Url.ToString());
			byte[] signature = Convert.FromBase64String(Signature);
			if (!csp.VerifyData(verifiableUrl, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
			{
				throw new ArgumentException("Invalid signature for " + Url + ".", "Signatures.BaseUrls");
			}

			return new Uri(Url);
		}
	}
}
