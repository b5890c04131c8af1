/*
 * P/Invoke declarations for kernel32 LoadLibrary, GetProcAddress and FreeLibrary, used to load a
 * native library and look up its exports at run time.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.Das.Local.CER
{
    class DLL
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
