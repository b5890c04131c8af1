using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Autodesk.Das.Shared.Models
{
	[JsonObject(MemberSerialization.OptIn)]
	public class WorkItemSignatures
	{
		[JsonProperty(PropertyName = "activityId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string ActivityId { get; init; }

		[JsonProperty(PropertyName = "baseUrls", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public IReadOnlyCollection<SignedUrl> BaseUrls { get; init; }

		/// <summary>
		/// Any single bad signature throws, so the set comes back only when every listed address
		/// verifies; a missing list gives an empty set.
		/// </summary>
		public ISet<Uri> GetVerifiedUrls(System.Security.Cryptography.RSA csp)
		{
			HashSet<Uri> verifiedUrls = new HashSet<Uri>();

			// BaseUrls signatures are optional but the cryptography is the same, so where signatures are available
			// each Url can be authenticated and added to the prefixes set.
			if (BaseUrls != null)
			{
				foreach (SignedUrl signedUrl in BaseUrls)
				{
					verifiedUrls.Add(signedUrl.GetVerifiedUri(csp));
				}
			}

			return verifiedUrls;
		}
	}
}
