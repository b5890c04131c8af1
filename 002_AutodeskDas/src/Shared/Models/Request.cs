/*
 * Describes an HTTP request as a required URL plus optional headers, verb and multipart content,
 * serialized opt-in with Json.NET. In JSON, null headers and multiparts are omitted. A verb of Get
 * is left out when writing and filled back in when reading, through IgnoreAndPopulate with the Get
 * default. UrlSetting derives from this class.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Request
	{
		public Request(Uri url, Header headers = default, Verb verb = Verb.Get, Multipart multiparts = default)
		{
			this.Url = url;
			this.Headers = headers;
			this.Verb = verb;
			this.Multiparts = multiparts;
		}

		[JsonProperty(PropertyName = "url", Required = Required.Always)]
		public Uri Url { get; init; }

		[JsonProperty(PropertyName = "headers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public Header Headers { get; init; }

		[JsonProperty(PropertyName = "verb", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		[DefaultValue(Verb.Get)]
		public Verb Verb { get; init; }

		[JsonProperty(PropertyName = "multiparts", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public Multipart Multiparts { get; init; }
	}
}
