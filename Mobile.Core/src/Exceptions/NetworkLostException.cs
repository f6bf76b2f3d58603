/*
 * Exception type that passes a message and optional inner exception to ApplicationException.
 */
using System;

namespace Mobile.Core.Exceptions
{
    public class NetworkLostException : ApplicationException
    {
        public NetworkLostException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
