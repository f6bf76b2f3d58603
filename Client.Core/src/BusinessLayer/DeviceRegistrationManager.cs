/*
 * Tracks the server's device registration result and shows or hides a full-screen device alert to
 * match it. The result is cached in memory and persisted in the local database under DATABASE_KEY:
 * reading it loads from the database on first use, and assigning it writes through and then
 * re-runs CheckForUnregisteredDevice. The check runs on construction, after every assignment
 * (including the one DisconnectDevice makes with the replace-device response), and Dispose hides
 * the alert. The web call and alert display are virtual methods, so subclasses can replace them.
 */
using System;
using System.Threading.Tasks;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Contracts.Shared.Types;

// ReSharper disable InconsistentNaming

namespace Client.Core.BusinessLayer
{
	public class DeviceRegistrationManager : IDisposable
	{
		public const string DATABASE_KEY = "DeviceRegistration";
		public const string UNEXPECTED_NULL_OTHERDEVICES_ERROR = "Null OtherDevices in result, cannot show disconnect screen";
		public const string NO_OTHERDEVICES_ERROR = "Zero OtherDevices in result, cannot show disconnect screen";

		/// <summary>
		/// Null means nothing is loaded yet, so while it stays null each read of the property goes
		/// back to the database.
		/// </summary>
		DeviceRegistrationResult deviceRegistrationResult;

		public DeviceRegistrationResult DeviceRegistrationResult
		{
			get
			{
				if (deviceRegistrationResult == null)
				{
					// If nothing is stored under the key this stays null, and the next read tries
					// the database again.
					deviceRegistrationResult = Database.ReadSerializedObject<DeviceRegistrationResult>(DATABASE_KEY);
				}

				return deviceRegistrationResult;
			}
			set
			{
				deviceRegistrationResult = value;
				// Persisting happens before the re-check, so the alert state always follows a
				// result that is already saved.
				Database.WriteSerializedObject(DATABASE_KEY, value);
				CheckForUnregisteredDevice();
			}
		}

		public DeviceRegistrationManager()
		{
			CheckForUnregisteredDevice();
		}

		public void CheckForUnregisteredDevice()
		{
			// CheckForUnregisteredDevice will cause the alert to be shown if needed.
			// Checking for login here will ensure that we don't end up trumping the login screen if not logged in yet.
			if (!Services.Get<CredentialStore>().IsLoggedIn)
			{
				return;
			}

			if (DeviceRegistrationResult == null)
			{
				return;
			}

			// A result without an OtherDevices list also leaves the alert state unchanged and only
			// logs.
			if (DeviceRegistrationResult.OtherDevices == null)
			{
				Logger.Log(LogLevel.Info, UNEXPECTED_NULL_OTHERDEVICES_ERROR);
				return;
			}

			// The alert shows when this device is not registered, or when other devices already
			// fill the limit: with MaxRegisteredDevices 3 and 3 other devices it shows even though
			// DeviceRegistered is true; with 2 it is hidden.
			if (DeviceRegistrationResult.OtherDevices.Count >= DeviceRegistrationResult.MaxRegisteredDevices || !DeviceRegistrationResult.DeviceRegistered)
			{
				ShowDeviceRegistrationAlert();
			}
			else
			{
				HideDeviceRegistrationAlert();
			}
		}

		/// <summary>
		/// On success the assignment persists the new result and re-evaluates the alert; on failure
		/// the stored result is untouched, the waiting indicator is still hidden, and a generic
		/// error alert is shown.
		/// </summary>
		public async Task DisconnectDevice(DeviceDef device)
		{
			try
			{
				Services.Get<DeviceManager>().ShowWaitingIndicator();

				//Make call
				DeviceRegistrationResult = await SendReplaceDeviceRequest(device.Id);

				Services.Get<DeviceManager>().HideWaitingIndicator();
			}
			catch (Exception ex)
			{
				Services.Get<DeviceManager>().HideWaitingIndicator();
				EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
			}
		}

		public virtual async Task<DeviceRegistrationResult> SendReplaceDeviceRequest(Guid deviceId)
		{
			return await Services.Get<WebService>().SendReplaceDeviceRequest(deviceId);
		}

		public virtual void ShowDeviceRegistrationAlert()
		{
			FullScreenAlert.ShowDeviceRegistrationAlert();
		}

		public virtual void HideDeviceRegistrationAlert()
		{
			FullScreenAlert.HideDeviceRegistrationAlert();
		}

		public void Dispose()
		{
			HideDeviceRegistrationAlert();
		}
	}
}
