/*
 * Internal holder for product, profile and language strings, with no behavior.
 */
namespace Autodesk.Das.Local
{
	internal class AmbientJobProperties
	{
		public string Product;

		public string Profile;

		public string Language;
	}
}
