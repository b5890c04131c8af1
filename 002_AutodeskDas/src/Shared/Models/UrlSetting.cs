/*
 * A setting that is a full Request. SettingConverter picks it whenever a JSON object has a url
 * property.
 */
using Newtonsoft.Json;
using System;

namespace Autodesk.Das.Shared.Models
{
	[JsonObject(MemberSerialization.OptIn)]
	public class UrlSetting : Request, ISetting
	{
		public UrlSetting(Uri url, Header headers, Verb verb) : base(url, headers, verb)
		{

		}

		internal UrlSetting() : base(null, null, Verb.Get)
		{

		}
	}
}
