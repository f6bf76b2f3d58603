/*
 * Holds editable account and app settings for binding. The constructor copies the employee's
 * names, username and phone, then reads three boolean flags and an optional PIN from a string
 * settings map. Every property setter passes through SetProperty from BindableBase. Nothing is
 * written back to the employee or the settings map.
 */
using System.Collections.Generic;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels
{
	public class SettingsViewModel : BindableBase
	{
		private string _username;
		private string _firstName;
		private string _lastName;
		private string _phoneNumber;
		private bool _requirePasswordOnLaunch;
		private string _pinCode;
		private bool _autoSyncOnlyOnWifi;
		private bool _useNativeBarcodeScanner;

		/// <summary>
		/// Both arguments are dereferenced without checks, so a null employee or settings map
		/// throws.
		/// </summary>
		public SettingsViewModel (EmployeeDef employee, IDictionary<string, string> settings)
		{
			_firstName = employee.FirstName;
			_lastName = employee.LastName;
			_username = employee.Username;
			_phoneNumber = employee.PhoneNumber;

			// Each flag is false when its key is missing or its text doesn't parse as a boolean.
			// For example, "yes" gives false and "True" gives true.
			if(settings.ContainsKey("RequirePasswordOnLaunchSetting"))
			{
				var result = false;
				if(!bool.TryParse(settings["RequirePasswordOnLaunchSetting"], out result))
				{
					result = false;
				}
				_requirePasswordOnLaunch = result;
			}
			else
			{
				_requirePasswordOnLaunch = false;
			}

			if (settings.ContainsKey("AutoSyncOnlyOnWifi"))
			{
				var result = false;
				if (!bool.TryParse(settings["AutoSyncOnlyOnWifi"], out result))
				{
					result = false;
				}
				_autoSyncOnlyOnWifi = result;
			}
			else
			{
				_autoSyncOnlyOnWifi = false;
			}

			if (settings.ContainsKey("UseNativeBarcodeScanner"))
			{
				var result = false;
				if (!bool.TryParse(settings["UseNativeBarcodeScanner"], out result))
				{
					result = false;
				}

				_useNativeBarcodeScanner = result;
			}
			else
			{
				_useNativeBarcodeScanner = false;
			}

			// Without a PinCode key the PIN stays null.
			if(settings.ContainsKey("PinCode"))
			{
				_pinCode = settings["PinCode"];
			}
		}

		public string Username
		{ 
			get { return _username; } 
			// Only code in the same assembly can change Username; the other properties are
			// publicly settable.
			internal set {  SetProperty(ref _username, value);  }
		}

		public string FirstName
		{ 
			get { return _firstName; } 
			set { SetProperty(ref _firstName, value); }
		}

		public string LastName
		{ 
			get { return _lastName; } 
			set { SetProperty(ref _lastName, value); }
		}

		public string PhoneNumber
		{ 
			get { return _phoneNumber; } 
			set { SetProperty(ref _phoneNumber, value); }
		}

		public bool RequirePasswordOnLaunch
		{
			get { return _requirePasswordOnLaunch; }
			set { SetProperty(ref _requirePasswordOnLaunch, value); }
		}

		public string PinCode
		{
			get { return _pinCode; }
			set { SetProperty(ref _pinCode, value); }
		}

		public bool AutoSyncOnlyOnWifi
		{
			get { return _autoSyncOnlyOnWifi; }
			set { SetProperty(ref _autoSyncOnlyOnWifi, value); }
		}

		public bool UseNativeBarcodeScanner
		{
			get { return _useNativeBarcodeScanner; }
			set { SetProperty(ref _useNativeBarcodeScanner, value); }
		}
	}
}
