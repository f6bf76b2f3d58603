using System.Collections.Generic;
using Mobile.Common.Models;
using Mobile.Common.Sync;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Answer of sync/incremental: the resource changes not yet acknowledged by this device.
    /// </summary>
    public class IncrementalSyncResponseDto
    {
        public bool? Revoked { get; set; }
        public UpdateInfoDto Update { get; set; }
        public MaxDevicesDto MaxDevices { get; set; }
        public ClientDto Client { get; set; }
        public IEnumerable<ResourceChangeDto> ResourceChanges { get; set; }
    }
}
