/*
 * A marker interface whose JSON reading goes through SettingConverter's dispatch on a url
 * property.
 */
using Autodesk.Das.Shared.Utility;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
	[JsonConverter(typeof(SettingConverter))]
	public interface ISetting
	{
	}
}
