/*
 * Exception derived from ApplicationException, taking a message and an optional inner exception,
 * which defaults to null.
 */
using System;

namespace DrabeRia.Azure.Blobs
{
    public class BlobLeaseException : ApplicationException
    {
        public BlobLeaseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
