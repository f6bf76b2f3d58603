/*
 * Wraps a required inner exception raised during login sync under a fixed message.
 */
using System;

namespace Mobile.Core.Exceptions
{
    public class LoginSyncException : ApplicationException
    {
        public LoginSyncException(Exception innerException)
            : base("Unexpected login sync error", innerException)
        {
        }
    }
}
