/*
 * Signals that a device needs a full sync; the message carries the device ID.
 */
using System;

namespace Mobile.Core.Exceptions
{
    public class FullSyncRequiredException : ApplicationException
    {
        public FullSyncRequiredException(Guid deviceId, Exception? innerException = null)
            : base($"Full sync required: ID {deviceId}", innerException)
        {
        }
    }
}
