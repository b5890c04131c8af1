/*
 * Represents a submitted work item: an activity id, named arguments, optional signatures and an
 * optional processing time limit. Its methods check that no id was supplied, validate reserved
 * arguments against feature flags, verify signatures when a public key is given, rebuild XrefTree
 * arguments with resolved URIs, and assign an id. Each method works on the current Arguments,
 * which ResolveParameterizedUris swaps for a new read-only dictionary rather than changing the old
 * one.
 */
using Autodesk.Das.Shared.Models.DesignAutomation;
using Autodesk.Das.Shared.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Das.Shared.Models
{
	[JsonObject(MemberSerialization.OptIn)]
	public class WorkItem
	{
		public WorkItem(SimpleId id, AliasId activityId, IReadOnlyDictionary<string, IArgument> arguments)
		{
			this.Id = id;
			this.ActivityId = activityId;
			this.Arguments = arguments;
		}

		[JsonProperty(PropertyName = "id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public SimpleId Id { get; private set; }

		[JsonProperty(PropertyName = "activityId", Required = Required.Always)]
		public AliasId ActivityId { get; init; }

		[JsonProperty(PropertyName = "arguments", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public IReadOnlyDictionary<string, IArgument> Arguments { get; private set; }

		[JsonProperty(PropertyName = "signatures", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public WorkItemSignatures Signatures { get; init; }

		[JsonProperty(PropertyName = "limitProcessingTimeSec", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int? LimitProcessingTimeSec { get; init; }

		/// <summary>
		/// Id has a private setter, so this is the only member here that changes it after
		/// construction.
		/// </summary>
		public void AddId(SimpleId id)
		{
			Id = id;
		}

		/// <summary>
		/// Throws with parameter name "id" when an id is already present.
		/// </summary>
		public void ValidateIdIsNull()
		{
			if (Id != null)
			{
				throw new ArgumentException("Id should be null.", nameof(Id).ToLower());
			}
		}

		/// <summary>
		/// A null key skips every check. Otherwise the activity id signature must exist and verify
		/// first. The verified base URLs then form the prefix set that each argument checks its own
		/// URLs against.
		/// </summary>
		public void VerifySignatures(PublicKey publicKey)
		{
			if (publicKey == null)
			{
				return;
			}

			if (Signatures == null || string.IsNullOrEmpty(Signatures.ActivityId))
			{
				throw new ArgumentException("Argument must be specified when using 3-legged oauth token.", "Signatures.ActivityId");
			}

			using RSA csp = RSA.Create();
			try
			{
				RSAParameters publicKeyParameters = new RSAParameters
				{
					Exponent = publicKey.Exponent,
					Modulus = publicKey.Modulus
				};

				csp.ImportParameters(publicKeyParameters);

				// The activity id is signed as its string form in UTF-16, the same encoding
				// SignedUrl uses for URLs.
				byte[] verifiableActivityId = Encoding.Unicode.GetBytes(ActivityId.ToString());
				byte[] activityIdSignature = Convert.FromBase64String(Signatures.ActivityId);
				if (!csp.VerifyData(verifiableActivityId, activityIdSignature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
				{
					throw new ArgumentException("Invalid ActivityId signature.", "Signatures.ActivityId");
				}

				ISet<Uri> prefixes = Signatures.GetVerifiedUrls(csp);

				if (Arguments != null)
				{
					foreach (KeyValuePair<string, IArgument> argument in Arguments)
					{
						argument.Value.VerifyUrls(prefixes);
					}
				}
			}
			catch (CryptographicException e)
			{
				// Bad key material or signature bytes surface as ArgumentException on Signatures,
				// keeping the original as the inner exception.
				throw new ArgumentException("Cryptographic error.", nameof(Signatures), e);
			}
			catch (FormatException e)
			{
				throw new ArgumentException("Format error.", nameof(Signatures), e);
			}
		}

		public void ValidateArguments(FeatureFlagsPerNickname featureFlags)
		{
			// When the key is present and holds an XrefTreeArgument, its verb must be Put or Post.
			// Any other argument kind under that key passes.
			void ValidateArgVerb(IReadOnlyDictionary<string, IArgument> args, string key)
			{
				if (args != null && args.TryGetValue(key, out IArgument foundArg))
				{
					if (foundArg is XrefTreeArgument xrefArgument &&
						xrefArgument.Verb != Verb.Put &&
						xrefArgument.Verb != Verb.Post)
					{
						throw new ArgumentException($"'{nameof(Verb)}' have to be '{Verb.Put}' or '{Verb.Post}'", nameof(Verb));
					}
				}
			}

			if (Arguments == null)
			{
				return;
			}

			ValidateArgVerb(Arguments, ReservedWords.OnProgress);
			ValidateArgVerb(Arguments, ReservedWords.OnComplete);

			// adsk3LeggedToken is refused unless the Revit_RCW flag is on.
			if (Arguments.ContainsKey(ReservedWords.ADSK3LeggedToken) && !featureFlags.Revit_RCW)
			{
				throw new ArgumentException($"Argument of '{ReservedWords.ADSK3LeggedToken}' is disallowed.", nameof(ReservedWords.ADSK3LeggedToken));
			}
			if (Arguments.TryGetValue(ReservedWords.ADSKDebug, out IArgument argument))
			{
				// The adskDebug value is parsed as AdskDebuggingOptions. The item is rejected when
				// that yields null or when UploadJobFolder does not parse as a boolean, such as
				// "True" or "false".
				AdskDebuggingOptions options = JsonConvert.DeserializeObject<AdskDebuggingOptions>((argument as StringArgument)?.Value);
				if (options == null || !bool.TryParse(options.UploadJobFolder, out bool _))
				{
					throw new ArgumentException("Invalid ADSK debugging options.", ReservedWords.ADSKDebug);
				}
			}
		}

		/// <summary>
		/// Builds a fresh dictionary with the same keys. Each XrefTreeArgument is rebuilt around
		/// the Uri made from parsingFunc's string, keeping its headers, verb and local name. Other
		/// arguments are carried over as is, and a null Arguments stays null.
		/// </summary>
		public void ResolveParameterizedUris(Func<XrefTreeArgument, string> parsingFunc)
		{
			if (parsingFunc == null)
			{
				throw new ArgumentException("Function for resolving parameters is missing.");
			}

			if (Arguments != null)
			{
				Dictionary<string, IArgument> verifiedArguments = [];

				foreach (KeyValuePair<string, IArgument> a in Arguments)
				{
					if (a.Value is XrefTreeArgument url)
					{
						XrefTreeArgument verified = new XrefTreeArgument(
							new Uri(parsingFunc(url)),
							url.Headers,
							url.Verb,
							url.LocalName);
						verifiedArguments.Add(a.Key, verified);
					}
					else
					{
						verifiedArguments.Add(a.Key, a.Value);
					}
				}

				Arguments = new ReadOnlyDictionary<string, IArgument>(verifiedArguments);
			}
		}
	}
}
