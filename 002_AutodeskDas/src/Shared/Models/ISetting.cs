using Autodesk.Das.Shared.Models.ErrorReporting;
using Autodesk.Das.Shared.Utility;

namespace Autodesk.Das.Shared.Models
{
	/// <summary>
	/// Marker interface; SettingConverter yields a StringSetting or a UrlSetting for it.
	/// </summary>
	public interface ISetting
	{
	}
}
