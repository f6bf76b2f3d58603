using System.Collections.Generic;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Answer of sync/full: account, user, device and permissions.
    /// </summary>
    public class FullSyncResponseDto
    {
        public ClientDto Client { get; set; }
        public UserSyncDto User { get; set; }
        public DeviceDto Device { get; set; }
        public MaxDevicesDto MaxDevices { get; set; }
        public bool? Revoked { get; set; }
        public IDictionary<string, bool> UserPermissions { get; set; }
    }
}
