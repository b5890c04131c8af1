/*
 * Wraps a native library loaded from a path: the constructor loads it once and keeps its module
 * handle for the life of the object. Each public method looks up the export with its own name
 * through GetProcAddress, turns the address into a managed delegate of the matching signature and
 * calls it at once. The lookup happens on every call, so a missing export only surfaces as
 * EntryPointNotFoundException when that method is used.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Autodesk.Das.Local.CER
{
    /// <summary>
    /// The engine's crash reporting library, loaded with DLL.LoadLibrary; each method calls the
    /// library's export of the same name.
    /// </summary>
    internal class CerDLL
    {
        /// <summary>
        /// Each delegate gives one export's native signature; the attribute sets stdcall, and
        /// CharSet.Unicode here marshals strings as UTF-16.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate void StringFunction(string value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void VoidFunction();

        /// <summary>
        /// A bool parameter of a delegate is marshalled by default as a 4-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void SetBoolParamFunction(int param, bool value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate void SendReportFunction(string report, bool value);

        private readonly IntPtr module;

        public CerDLL(string path)
        {
            module = DLL.LoadLibrary(path);
            // A zero handle is how the load reports failure, so the object is never built without
            // a module.
            if (module == IntPtr.Zero)
            {
                throw new FileLoadException("Cannot load " + path + ".");
            }
        }

        public void SetSenddmpPath(string path) => Export<StringFunction>(nameof(SetSenddmpPath))(path);

        public void RegisterUPI(string path) => Export<StringFunction>(nameof(RegisterUPI))(path);

        public void EnableWindowsErrorReporting() => Export<VoidFunction>(nameof(EnableWindowsErrorReporting))();

        public void SetBoolParam(int param, bool value) => Export<SetBoolParamFunction>(nameof(SetBoolParam))(param, value);

        /// <summary>
        /// A null exception passes a null string to the export.
        /// </summary>
        public void SendReport(Exception exception, bool value) => Export<SendReportFunction>(nameof(SendReport))(exception?.ToString(), value);

        private T Export<T>(string name) where T : Delegate
        {
            // The address is looked up by the exact export name on every call and not cached.
            var address = DLL.GetProcAddress(module, name);
            if (address == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException("Cannot find " + name + " in the crash reporting library.");
            }
            return Marshal.GetDelegateForFunctionPointer<T>(address);
        }
    }
}
