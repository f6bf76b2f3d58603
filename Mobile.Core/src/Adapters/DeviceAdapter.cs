/*
 * Reads device details from the legacy DeviceManager into a DeviceDto and stores converted
 * device-registration limits on the DeviceRegistrationManager. Both managers come from the service
 * locator on each access.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mobile.Core.Data.Dtos;

namespace Mobile.Core.Adapters
{
    public class DeviceAdapter : IDeviceAdapter
    {
        DeviceManager _deviceManager => Client.Core.Helpers.Services.Get<DeviceManager>();
        DeviceRegistrationManager _deviceRegistrationManager => Client.Core.Helpers.Services.Get<DeviceRegistrationManager>();

        public Platform Platform => _deviceManager.Platform;
        public bool IsMAUI => _deviceManager.IsMAUI;
        /// <summary>
        /// Platform is sent as its enum name and the device type as its numeric value.
        /// </summary>
        public DeviceDto GetSettingsFromDevice() => new()
        {
            SerialNumber = _deviceManager.GetSerialNumber(),
            Name = _deviceManager.GetName(),
            Model = _deviceManager.GetModel(),
            Platform = _deviceManager.Platform.ToString(),
            DeviceType = (int)_deviceManager.GetDeviceType(),
            Version = _deviceManager.GetVersion(),
            AppVersion = _deviceManager.GetAppVersion()
        };

        public void SetDeviceRegistration( MaxDevicesDto maxDevices )
        {
            // The converted registration result replaces whatever the manager held before.
            _deviceRegistrationManager.DeviceRegistrationResult = ConverterAdapter.ToLegacyDeviceRegistration( maxDevices );
        }
    }
}
