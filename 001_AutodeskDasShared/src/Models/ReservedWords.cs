namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// Names with special meaning to the service, which user-chosen names must be checked against.
    /// </summary>
    public class ReservedWords
    {
        ///<summary>Reserved words that are recognized by the service Parameter Set.</summary>
        public static readonly string[] Arguments = new string[] { "onProgress", "onComplete" };

        ///<summary>Special words that can be used for the Engine and AppPackage nicknames.</summary>
        public static readonly string[] Nicknames = new string[] { "me" };
    }
}
