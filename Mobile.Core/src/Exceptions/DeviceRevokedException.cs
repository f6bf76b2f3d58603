/*
 * Signals a revoked device; the message embeds the device ID, with an optional inner cause.
 */
using System;

namespace Mobile.Core.Exceptions
{
    public class DeviceRevokedException : ApplicationException
    {
        public DeviceRevokedException(Guid deviceId, Exception? innerException = null)
            : base($"Device is revoked: ID {deviceId}", innerException)
        {
        }
    }
}
