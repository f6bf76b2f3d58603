/*
 * Marker exception with no message; RetryHelper rethrows it at once, without retrying.
 */
using System;

namespace Mobile.Core.Exceptions
{
    public class StoppingException : ApplicationException
    {
        public StoppingException()
        {
        }
    }
}
