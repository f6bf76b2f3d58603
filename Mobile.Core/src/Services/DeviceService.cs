/*
 * Serves device information from two sources: live values read through the adapter, and a stored
 * copy kept as JSON in the settings repository under the "device" key. Registration limits are
 * written to both the repository and the adapter.
 */
using Client.Core.ServiceAccessLayer;
using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;

namespace Mobile.Core.Services;

public class DeviceService : IDeviceService
{
	private readonly ILogger _logger;
	private readonly ISettingsRepository _settingsRepository;
	private readonly IDeviceAdapter _adapter;

	public DeviceService( ILogger<DeviceService> logger, ISettingsRepository settingsRepository, IDeviceAdapter adapter )
	{
		_logger = logger;
		_settingsRepository = settingsRepository;
		_adapter = adapter;
	}

	public Platform Platform
	{
		get => _adapter.Platform;
	}

    public bool IsMAUI
	{
		get => _adapter.IsMAUI;
	}

	public DeviceDto GetDevice()
	{
		return _adapter.GetSettingsFromDevice();
	}

	/// <summary>
	/// Reads back whatever SaveDbDevice last stored under the same "device" key.
	/// </summary>
	public DeviceDbo GetDbDevice()
	{
		return _settingsRepository.GetJsonSetting<DeviceDbo>("device");
	}

	public void SaveDbDevice(DeviceDbo device)
	{
		_settingsRepository.SaveJsonSetting("device", device);
	}

	/// <summary>
	/// Saves to the repository before updating the adapter, so if saving throws, the adapter keeps
	/// its previous registration data.
	/// </summary>
	public void SaveMaxDeviceData(MaxDevicesDto data)
	{
		_settingsRepository.SaveJsonSetting("DeviceRegistration", data);
		_adapter.SetDeviceRegistration(data);
	}
}
