/*
 * Keeps the most recent log message, exception and form error in public properties and routes each
 * entry to two outputs: a device console and a remote logging service. Both outputs are empty
 * virtual methods here, so nothing leaves the process unless a subclass overrides them. Log
 * forwards only the Error and Critical levels remotely, while the exception methods forward unless
 * ShouldLogToService filters the failure out. The IfConnected variants first ask the connection
 * manager registered in Services and fall back to console-only output when offline or when none is
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DrabeRia.Common.Utilities;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using System.Text;

namespace Client.Core.ServiceAccessLayer
{
    public class LogManager
    {
        public const string LOG_TAG = "formsclient";
        /// <summary>
        /// Gateway-side unavailability codes; an HttpException carrying either one is treated as
        /// transient and kept out of the remote log.
        /// </summary>
        private static readonly ISet<HttpStatusCode> _statusCodesToIgnore = new HashSet<HttpStatusCode>
                                                      {
                                                          HttpStatusCode.ServiceUnavailable,
                                                          HttpStatusCode.GatewayTimeout
                                                      };

        /// <summary>
        /// False when no ConnectionManagerBase is registered, so callers fall back to console-only
        /// logging before the services are set up.
        /// </summary>
        private bool HasConnection => Services.IsSet<ConnectionManagerBase>() && Services.Get<ConnectionManagerBase>().HasConnection();

        public string LastFormError { get; set; }
        public Exception LastException { get; set; }
        public string LastExceptionLog { get; set; }
        public string LastLog { get; set; }

        public virtual string ClientId { get; protected set; }
        public virtual string UserId { get; protected set; }
        public virtual string Username { get; protected set; }

        public virtual void SetMetaInfo(string userId, string username, string clientId, string appVersion)
        {
            ClientId = clientId;
            UserId = userId;
            Username = username;
        }

        /// <summary>
        /// Other levels go only to the console. Error and Critical are wrapped in a new Exception
        /// whose message carries the level prefix, e.g. Error with "x" sends "Log Level: Error -
        /// x".
        /// </summary>
        public void Log(LogLevel level, string message)
        {
            LastLog = message;

            LogToDeviceConsole(message, level);

            switch (level)
            {
                case LogLevel.Critical:
                    SendExceptionLogToLoggingService(new Exception("Log Level: Critical - " + message));
                    break;

                case LogLevel.Error:
                    SendExceptionLogToLoggingService(new Exception("Log Level: Error - " + message));
                    break;
            }
        }

        public void LogException(Exception ex)
        {
            var message = JargonManager.ExceptionToString(ex);
            LastException = ex;
            LastExceptionLog = message;
            LogToDeviceConsole(message, LogLevel.Error);

            // The filter receives the exception's own message, not the formatted text, so a
            // WebException is matched by its plain message.
            if (ShouldLogToService(ex.Message, ex))
            {
                SendExceptionLogToLoggingService(ex);
            }
        }

        public void LogException(string message, Exception ex)
        {
            message = message + " - " + JargonManager.ExceptionToString(ex);
            LastException = ex;
            LastExceptionLog = message;
            LogToDeviceConsole(message, LogLevel.Error);

            if (ShouldLogToService(message, ex))
            {
                SendExceptionLogToLoggingService(message, ex);
            }
        }

        /// <summary>
        /// Returns false for a WebException with either of the two listed messages and for an
        /// HttpException whose status is in _statusCodesToIgnore; any other exception, including
        /// non-HTTP ones, returns true.
        /// </summary>
        private bool ShouldLogToService(string message, Exception ex)
        {
            if (ex is System.Net.WebException 
                && (message == "The request timed out." || message == "The network connection was lost."))
            {
                return false;
            }

            if (ex is HttpException httpEx && httpEx != null)
            {
                var statusCode = httpEx.StatusCode;
                if (_statusCodesToIgnore.Contains(httpEx.StatusCode))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Wraps the detail as the InnerException of a new exception whose message names the form
        /// and the summary, and logs it through LogException. It then stores the summary text plus
        /// the formatted detail in LastFormError.
        /// </summary>
        public void LogFormException(Guid formId, string errorSummary, Exception detailedException)
        {
            var totalException = new StringBuilder();
            totalException.AppendLine($"One or more unexpected form errors were encountered in form `{formId}`.");
            totalException.AppendLine($"Error summary: {errorSummary}");
            var ex = new Exception(totalException.ToString(), detailedException);
            LogException(ex);
            LastFormError = $"{totalException} Details={JargonManager.ExceptionToString(detailedException)}";
        }

        public void LogFormError(Guid formId, string errorSummary, string errorDetails)
        {
            LogFormException(formId, errorSummary, new Exception(errorDetails));
        }

        /// <summary>
        /// When offline the message is still formatted the same way and printed, but the Last*
        /// properties are not updated and nothing is sent.
        /// </summary>
        public void LogExceptionIfConnected(string message, Exception ex)
        {
            if (HasConnection)
            {
                LogException(message, ex);
            }
            else
            {
                LogToDeviceConsole(message + " - " + JargonManager.ExceptionToString(ex), LogLevel.Error);
            }
        }

        public void LogExceptionIfConnected(Exception ex)
        {
            if (HasConnection)
            {
                LogException(ex);
            }
            else
            {
                LogToDeviceConsole(JargonManager.ExceptionToString(ex), LogLevel.Error);
            }
        }

        public void LogIfConnected(LogLevel logLevel, string message)
        {
            if (HasConnection)
            {
                Log(logLevel, message);
            }
            else
            {
                LogToDeviceConsole(message, logLevel);
            }
        }

        /// <summary>
        /// Override points; the base versions discard their input, so a plain LogManager only
        /// updates the Last* properties.
        /// </summary>
        public virtual void LogToDeviceConsole(string message, LogLevel logLevel = LogLevel.Error)
        {
        }

        public virtual void SendExceptionLogToLoggingService(Exception ex)
        {
        }

        public virtual void SendExceptionLogToLoggingService(string message, Exception ex)
        {
        }

        public virtual void SetRaygun(string raygunKey)
        {
        }
    }
}
