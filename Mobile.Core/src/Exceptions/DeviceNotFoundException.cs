/*
 * Signals a device lookup that found nothing; the message embeds the device ID.
 */
using System;

namespace Mobile.Core.Exceptions
{
    public class DeviceNotFoundException : ApplicationException
    {
        public DeviceNotFoundException(Guid deviceId, Exception? innerException = null)
            : base($"Device not found: ID {deviceId}", innerException)
        {
        }
    }
}
