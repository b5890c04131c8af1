/*
 * Handles unhandled exceptions for the current AppDomain once Register subscribes it. For each
 * one, it logs the type, message and stack trace, plus one level of inner exception. It then
 * passes the exception to the CER engine as a report and exits the process with code 1.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Autodesk.Das.Local.CER
{
    class ExceptionHandler
    {
        private readonly CerDLL m_cerDll;
        private readonly ILogger m_logger;

        public ExceptionHandler(CerDLL cerDll, ILogger logger)
        {
            m_cerDll = cerDll;
            m_logger = logger;
        }

        public void Register()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                m_logger.LogError("[ExceptionHandler] Unhandled exception:");
                m_logger.LogError("Type: " + ex.GetType().FullName);
                m_logger.LogError("Message: " + ex.Message);
                m_logger.LogError("Stack Trace: " + ex.StackTrace);

                // Only the first inner exception is logged; deeper nested exceptions are not
                // walked.
                if(ex.InnerException != null)
                {
                    m_logger.LogError("Inner Exception:");
                    m_logger.LogError("Type: " + ex.InnerException.GetType().FullName);
                    m_logger.LogError("Message: " + ex.InnerException.Message);
                    m_logger.LogError("Stack Trace: " + ex.InnerException.StackTrace);
                }
            }
            else
            {
                // Reached when the thrown object is not an Exception; the object is logged through
                // its string form instead.
                m_logger.LogError("[ExceptionHandler] Unhandled exception object is not of type Exception.");
                m_logger.LogError($"Exception Object: {e.ExceptionObject}");
            }
            // Runs after both branches, so SendReport receives null as its exception when the
            // thrown object was not an Exception.
            m_cerDll.SendReport(ex, true);
            // Exit code 1 ends the process right after the report is handed off.
            Environment.Exit(1);
        }

    }
}
