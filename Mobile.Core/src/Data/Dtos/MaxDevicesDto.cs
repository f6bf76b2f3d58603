using System.Collections.Generic;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Device-count limit of the account and the other devices registered to the user.
    /// </summary>
    public class MaxDevicesDto
    {
        public bool DeviceRegistered { get; set; }
        public int MaxRegisteredDevices { get; set; }
        public List<OtherDeviceDto> OtherDevices { get; set; }
    }
}
