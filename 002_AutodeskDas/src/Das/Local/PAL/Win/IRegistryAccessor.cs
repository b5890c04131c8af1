/*
 * Registry abstraction exposing an HKCU key name and deletion of an HKCU subkey tree.
 */
namespace Das.Local.PAL.Win
{
    internal interface IRegistryAccessor
    {
        string HKCUKeyName { get; }
        void RemoveHKCUSubKeyTree(string subKey);
    }
}
