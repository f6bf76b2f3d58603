using Microsoft.Extensions.Logging;
using System;

namespace DrabeRia.Common.Utilities
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Logs an error but wrapped in a WrapperException.  This is used for Exceptions that are wanted in Applications Insights tools.
        /// </summary>
        public static void LogWrappedError(this ILogger logger, string genericMessage, Exception exception)
        {
            // The generic message becomes both the log text and the outer exception message, so
            // logs group under one message while the real cause sits in InnerException.
            var wrappedException = new WrapperException(genericMessage, exception);
            logger.LogError(wrappedException, genericMessage);
        }

        /// <summary>
        /// Logs an error but wrapped in a WrapperException.  This is used for Exceptions that are wanted in Applications Insights tools.
        /// </summary>
        public static void LogWrappedError(this ILogger logger, string genericMessage, string detailedMessage, Exception exception = null)
        {
            // Wraps the detailed text in its own exception so it shows up as the inner exception
            // under the generic wrapper.
            var worker = new Exception(detailedMessage, exception);
            logger.LogWrappedError(genericMessage, worker);
        }
    }

}
