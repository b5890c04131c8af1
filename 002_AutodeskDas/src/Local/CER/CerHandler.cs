/*
 * Sets up native crash reporting on Windows only. It finds the engine DLL in the given folder,
 * checks that senddmp.exe and UpiConfig.xml exist, then loads and configures the engine through
 * CerDLL. Last, it hooks an ExceptionHandler into unhandled-exception handling. If any step fails,
 * it logs the error and changes the process error mode so that Windows error dialogs and reports
 * are suppressed.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Runtime.Versioning;

namespace Autodesk.Das.Local.CER
{
    internal class CerHandler
    {
        private CerDLL dll;
        private ExceptionHandler exceptionHandler;

        public CerHandler(ILogger logger, string engineFolder)
        {
            // On non-Windows platforms the constructor returns at once, leaving dll and
            // exceptionHandler null.
            if (!OperatingSystem.IsWindows()) return;

            logger.LogInformation("Initializing CER using folder " + engineFolder);

            string pathToCerEngine = Path.Combine(engineFolder, "cer.dll");
            if (!File.Exists(pathToCerEngine))
            {
                // Falls back to cerd.dll when cer.dll is absent; if neither exists, the first
                // check inside the try throws.
                pathToCerEngine = Path.Combine(engineFolder, "cerd.dll");
            }

            try
            {
                // Throw if cer engine not present. Prune failures
                if (!File.Exists(pathToCerEngine))
                {
                    throw new FileNotFoundException("Cannot find " + pathToCerEngine);
                }

                string pathToComms = Path.Combine(engineFolder, "CER", "senddmp.exe");
                if (!File.Exists(pathToComms))
                {
                    throw new FileNotFoundException("Cannot find " + pathToComms);
                }

                string pathToUPI = Path.Combine(engineFolder, "en-US", "UPI", "UpiConfig.xml");
                if (!File.Exists(pathToUPI))
                {
                    throw new FileNotFoundException("Cannot find " + pathToUPI);
                }

                // Each configuration call runs only after all three files were found, and the
                // handler is registered last, so a throw in any earlier step leaves no handler
                // attached.
                dll = new CerDLL(pathToCerEngine);
                dll.SetSenddmpPath(pathToComms);
                dll.RegisterUPI(pathToUPI);
                dll.EnableWindowsErrorReporting();
                dll.SetBoolParam(40003, true);
                exceptionHandler = new ExceptionHandler(dll, logger);
                exceptionHandler.Register();
                logger.LogInformation("CER initialized.");
            }
            catch(Exception e)
            {
                // Any failure in the try lands here. SetErrorMode returns the previous mode, so
                // the inner call clears the mode to 0 and hands back the old flags. Those flags
                // are OR-ed with the three suppression flags and set again, so earlier flags are
                // kept.
                logger.LogError(e, "Failed to initialize CER. CERs will not be sent.");
                logger.LogError(e, "Turning WER off to avoid spamming Microsoft.");
                //We could not enable CER event reporting.
                NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(ErrorModes.SYSTEM_DEFAULT)
                    | ErrorModes.SEM_NOGPFAULTERRORBOX
                    | ErrorModes.SEM_FAILCRITICALERRORS
                    | ErrorModes.SEM_NOOPENFILEERRORBOX);
            }
        }
    }
}
