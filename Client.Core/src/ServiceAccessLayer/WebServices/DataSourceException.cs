/*
 * Declares an exception type derived from ApplicationException, carrying an optional message and
 * inner exception.
 */
using System;

namespace Client.Core.ServiceAccessLayer.WebServices
{
    public class DataSourceException : ApplicationException
    {
        /// <summary>
        /// Both arguments default to null, so it can be thrown with no arguments.
        /// </summary>
        public DataSourceException(string message = null, Exception innerException = null) : base(message, innerException) {}
    }
}
