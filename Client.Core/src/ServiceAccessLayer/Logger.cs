/*
 * Routes logging calls through one static LogManager, which is created on first use unless one was
 * assigned beforehand. Each method forwards its arguments unchanged to the matching LogManager
 * method, so the actual logging and any connection checks happen there.
 */
using Mobile.Common;
using System;

namespace Client.Core.ServiceAccessLayer
{
    public static class Logger
    {
        /// <summary>
        /// Stays null until the getter first runs or the setter assigns a manager.
        /// </summary>
        private static LogManager logManager = null;
        public static LogManager LogManager
        {
            get
            {
                // Creation is deferred to first access, so a manager set before any logging call
                // replaces the default before one is ever built.
                if (logManager == null)
                {
                    logManager = new LogManager();
                }
                return logManager;
            }
            // Every later call uses the assigned manager, and assigning null makes the next access
            // build a fresh default.
            set { logManager = value; }
        }

        public static void Log(LogLevel level, string message)
        {
            LogManager.Log(level, message);
        }

        public static void LogException(Exception ex)
        {
            LogManager.LogException(ex);
        }

        public static void LogException(string message, Exception ex)
        {
            LogManager.LogException(message, ex);
        }

        public static void LogFormException(Guid formId, string errorSummary, Exception detailedException)
        {
            LogManager.LogFormException(formId, errorSummary, detailedException);
        }

        public static void LogFormError(Guid formId, string errorSummary, string errorDetails)
        {
            LogManager.LogFormError(formId, errorSummary, errorDetails);
        }

        public static void LogIfConnected(LogLevel level, string message)
        {
            LogManager.LogIfConnected(level, message);
        }

        public static void LogExceptionIfConnected(Exception ex)
        {
            LogManager.LogExceptionIfConnected(ex);
        }

        public static void LogExceptionIfConnected(string message, Exception ex)
        {
            LogManager.LogExceptionIfConnected(message, ex);
        }
    }
}
