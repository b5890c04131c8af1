/*
 * Reserved argument names plus prefix and nickname lists. Arguments gathers the four name
 * constants, which WorkItem.ValidateArguments looks up by key.
 */
namespace Autodesk.Das.Shared.Models
{
	public class ReservedWords
	{
		public static readonly string[] Arguments = [OnProgress, OnComplete, ADSK3LeggedToken, ADSKDebug];

		public static readonly string[] ArgumentPrefixes = ["adsk"];

		public static readonly string[] Nicknames = ["me"];

		public const string ADSK3LeggedToken = "adsk3LeggedToken";
		public const string ADSKDebug = "adskDebug";
		public const string OnProgress = "onProgress";
		public const string OnComplete = "onComplete";
	}
}
