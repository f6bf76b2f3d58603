/*
 * Declares device information: the platform, a MAUI flag, settings read from the device as a
 * DeviceDto, and recording registration from a MaxDevicesDto.
 */
using Client.Core.ServiceAccessLayer;
using Mobile.Core.Data.Dtos;

namespace Mobile.Core.Adapters;

public interface IDeviceAdapter
{
    Platform Platform { get; }
    bool IsMAUI { get; }
    DeviceDto GetSettingsFromDevice();
    void SetDeviceRegistration(MaxDevicesDto maxDevices);
}
