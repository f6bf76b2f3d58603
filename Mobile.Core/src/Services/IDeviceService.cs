/*
 * Reports the platform and device data, both as a DTO and as a database row, and saves that row
 * and the device-limit data.
 */
using Client.Core.ServiceAccessLayer;
using Mobile.Core.Data.Dtos;
using Mobile.Common.Dbos;

namespace Mobile.Core.Services;

public interface IDeviceService
{
    Platform Platform { get; }
    bool IsMAUI { get; }

    DeviceDto GetDevice();
    DeviceDbo GetDbDevice();
    void SaveDbDevice(DeviceDbo device);
    void SaveMaxDeviceData(MaxDevicesDto data);
}
