/*
 * Application exception carrying a message and an optional inner exception, which defaults to
 * null.
 */
using System;

namespace DrabeRia.Azure.Storage.Blob
{
    public class BlobLeaseException : ApplicationException
    {
        public BlobLeaseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
