using System;

namespace Mobile.Core.Exceptions
{
    /// <summary>
    /// Thrown when a sync stops in a way that a retry is not expected to get past; full sync logs
    /// it and ends.
    /// </summary>
    public class SyncUnlikelyToBeCompletedException : ApplicationException
    {
        public SyncUnlikelyToBeCompletedException(string message, Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }
}
