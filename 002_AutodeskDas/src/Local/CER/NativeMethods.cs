using System;
using System.Runtime.InteropServices;

namespace Autodesk.Das.Local.CER
{
 //It's highly recommended to `SetErrorMode` with
 //`SEM_FAILCRITICALERRORS|SEM_NOGPFAULTERRORBOX|SEM_NOALIGNMENTFAULTEXCEPT`
 //at very beginning of all of your executable codes.
 //
 //SEM_FAILCRITICALERRORS causes the system not to handle critical errors.
 //Critial error is error which causes crash such as STATUS_ACCESS_VIOLATION.
 //
 //SEM_NOGPFAULTERRORBOX turns off windows error reporting(so-called WER) for WER handles general GP error in kernelmode.
 //But if CERDLL is injected before SetErrorMode is called, there is a possibility WER runs.
 //Because WER is included in kernel32.dll and deeply involved in process initialization.
 //
 //SEM_NOALIGNMENTFAULTEXCEPT causes the system not to raise exception for unaligned access. Thus your code must not do unaligned access.Unaligned access is rarely happen in x86/x64.
 //Also, SetErrorMode MAY be overridden by SEM_NOOPENFILEERRORBOX if executable that combined with cerdll.dll.
    [Flags]
    enum ErrorModes : uint
    {
        /// <summary>
        /// Flags are combined with bitwise OR; SYSTEM_DEFAULT (0) alone clears every flag.
        /// </summary>
        SYSTEM_DEFAULT = 0x0,
        SEM_FAILCRITICALERRORS = 0x0001,
        SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,   //SEM_NOALIGNMENTFAULTEXCEPT (CER use SEM_FAILCRITICALERRORS except WinXP server 2003)
        SEM_NOGPFAULTERRORBOX = 0x0002,		  //SEM_NOGPFAULTERRORBOX causes the system not to display the Windows Error Reporting dialog box if a general protection (GP) fault happens.
        /// <summary>
        /// Not in the recommended set above, but CerHandler adds it when setup fails, so no
        /// open-file error box appears.
        /// </summary>
        SEM_NOOPENFILEERRORBOX = 0x8000,
    }

    static class NativeMethods
    {
        /// <summary>
        /// Returns the previous mode, so callers can read the current mode by setting one and then
        /// restoring it.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern ErrorModes SetErrorMode(ErrorModes mode);
    }
}
