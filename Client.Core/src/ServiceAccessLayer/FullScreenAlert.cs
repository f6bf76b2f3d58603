/*
 * Keeps the state of one app-wide full-screen alert and drives a platform subclass that reports
 * IsShowing and draws the alert through the ShowOnDevice, HideOnDevice and UpdateValuesOnDevice
 * hooks. Static helpers fill in the texts for relogin, device-registration, deactivated-user and
 * update-required alerts, and each one funnels into Show. Show stores every value, then either
 * refreshes the visible alert or shows it. Clicks come back through OnPrimaryButtonClick and
 * OnSecondaryButtonClick: relogin types go to LoginManager relogin or logout, and the other types
 * hide the alert if asked and then run the stored action. Services are looked up on each use.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Mobile.Common;
using System;
using System.Threading.Tasks;

namespace Client.Core.ServiceAccessLayer
{
	public abstract class FullScreenAlert : EncapsulatedSingleton<FullScreenAlert>
	{
		public abstract bool IsShowing { get; }
		public string NavigationTitle { get; private set; }
		public string Title { get; private set; }
		/// <summary>
		/// The same constant is passed as the title by ShowReloginAlert and is compared against in
		/// IsUnsavedDataWarningShowing.
		/// </summary>
		static private readonly string UNSAVED_DATA_WARNING_TITLE = JargonManager.INACTIVITY_TIMEOUT_UNSAVEDDATA;
		public string SecondaryButtonText { get; private set; }
		private FullScreenAlertType alertType;
		public bool HideOnButtonClick { get; private set; }
		/// <summary>
		/// Detected by comparing the title text, not alertType, so it holds only while Title is
		/// exactly this constant.
		/// </summary>
		public bool IsUnsavedDataWarningShowing => Title == UNSAVED_DATA_WARNING_TITLE;
		/// <summary>
		/// For these three types the click handlers ignore the stored actions and HideOnButtonClick
		/// and go to Relogin or logout instead.
		/// </summary>
		public bool IsReloginAlert => alertType == FullScreenAlertType.Inactivity || alertType == FullScreenAlertType.RemoteLogout || alertType == FullScreenAlertType.UnsavedDataWarning;
		public bool IsDeviceRegistrationAlert => alertType == FullScreenAlertType.DeviceRegistration;
		private Func<Task> primaryAction;
		private Func<Task> secondaryAction;

		/// <summary>
		/// Builds a new snapshot on each read. Its button actions are the click handlers, not the
		/// stored delegates, so the relogin routing still applies.
		/// </summary>
		public FullScreenAlertParameters parameters => new FullScreenAlertParameters(alertType, NavigationTitle, Title, Message, PrimaryButtonText, OnPrimaryButtonClick, SecondaryButtonText, OnSecondaryButtonClick, isShowingLoginLayout, HideOnButtonClick, showLogo);

		public virtual bool Relogin()
		{
			return Services.Get<LoginManager>().Relogin();
		}

		/// <summary>
		/// Reset to false by every Show; only ShowReloginLayout sets it to true.
		/// </summary>
		bool isShowingLoginLayout;
		string message;
		string primaryButtonText;
		bool showLogo;
		[Obsolete("Local authentication will soon be obsolete when we move to auth token support")]
		bool useLocalAuthentication;

		/// <summary>
		/// Pushes the new value to the device only while the alert is visible; otherwise the next
		/// ShowOnDevice picks it up.
		/// </summary>
		public string Message
		{
			get { return message; }
			set
			{
				message = value;

				if (IsShowing)
					UpdateValuesOnDevice();
			}
		}

		public string PrimaryButtonText
		{
			get { return primaryButtonText; }
			set
			{
				primaryButtonText = value;

				if (IsShowing)
					UpdateValuesOnDevice();
			}
		}

		/// <summary>
		/// Every field is assigned before the device call, so the final update or show sees the
		/// complete set. While the alert is visible, the Message and PrimaryButtonText setters also
		/// push intermediate updates.
		/// </summary>
		public void Show(FullScreenAlertType alertType, string navigationTitle, string title, string message, string primaryButtonText, Func<Task> primaryAction, string secondaryButtonText = null, Func<Task> secondaryAction = null, bool isReloginAlert = false, bool isDeviceRegistrationAlert = false, bool hideOnButtonClick = true, bool showLogo = false)
		{
			this.alertType = alertType;
			NavigationTitle = navigationTitle;
			Title = title;
			Message = message;
			PrimaryButtonText = primaryButtonText;
			this.primaryAction = primaryAction;
			SecondaryButtonText = secondaryButtonText;
			this.secondaryAction = secondaryAction;
			HideOnButtonClick = hideOnButtonClick;
			this.showLogo = showLogo;
			// Clears any login layout left over from a previous alert.
			isShowingLoginLayout = false;

			if (IsShowing)
				UpdateValuesOnDevice();
			else
				ShowOnDevice();
		}

		public void Hide()
		{
			HideOnDevice();
		}

		#region IFullScreenAlert Members

		/// <summary>
		/// The stored action is invoked but its task is not awaited, so the returned completed task
		/// does not wait for it.
		/// </summary>
		public Task OnPrimaryButtonClick()
		{
			if (IsReloginAlert)
			{
				Relogin();
			}
			else
			{
				if (HideOnButtonClick)
				{
					Hide();
				}

				primaryAction?.Invoke();
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// For relogin types, the unsaved-data warning forces a logout and the other two try a
		/// logout that keeps data. Other types hide first, then start the action without awaiting
		/// it.
		/// </summary>
		public async Task OnSecondaryButtonClick()
		{
			if (IsReloginAlert)
			{
				if (IsUnsavedDataWarningShowing)
				{
					await LogoutWithForce();
				}
				else
				{
					await TryLogoutWithDataPreservation();
				}
			}
			else
			{
				if (HideOnButtonClick)
				{
					Hide();
				}

				secondaryAction?.Invoke();
			}
		}

		private void ShowReloginLayout()
		{
			// Setting PrimaryButtonText pushes only while visible, so the explicit update below
			// also sends the layout flag.
			isShowingLoginLayout = true;
			PrimaryButtonText = JargonManager.BUTTON_LOGIN;
			UpdateValuesOnDevice();
		}

		public virtual string Password
		{
			// Throws unless a platform subclass overrides it.
			get { throw new NotImplementedException("Device needs to implement password field extraction"); }
		}

		#endregion

		/// <summary>
		/// No-op in the base; Show calls it only when IsShowing is false.
		/// </summary>
		protected virtual void ShowOnDevice()
		{
		}

		protected virtual void HideOnDevice()
		{
		}

		protected virtual void UpdateValuesOnDevice()
		{
		}

		public static void ShowUnsavedDataWarning()
		{
			ShowReloginAlert(FullScreenAlertType.UnsavedDataWarning);
		}

		/// <summary>
		/// Exceptions raised while building or showing are reported through Alert and not rethrown.
		/// Any type other than these three falls through the switch and shows nothing.
		/// </summary>
		public static void ShowReloginAlert(FullScreenAlertType alertType)
        {
			try
            {
				switch(alertType)
                {
					case FullScreenAlertType.Inactivity:
						{
							// Inactivity and RemoteLogout share the navigation title and button
							// texts and differ only in title and message.
							SingletonInstance.BuildAndShowReloginAlert(alertType, JargonManager.INACTIVITY_TIMEOUT_NAVIGATIONTITLE, JargonManager.INACTIVITY_TIMEOUT_TITLE, Services.Get<CredentialStore>().AddUserNameToMessage(JargonManager.INACTIVITY_TIMEOUT_MESSAGE), JargonManager.INACTIVITY_TIMEOUT_PRIMARYBTNTEXT, JargonManager.INACTIVITY_TIMEOUT_SECONDARYBTNTEXT, false, false);
							break;
						}
					case FullScreenAlertType.RemoteLogout:
						{
							SingletonInstance.BuildAndShowReloginAlert(alertType, JargonManager.INACTIVITY_TIMEOUT_NAVIGATIONTITLE, JargonManager.REMOTE_LOGOUT_TITLE, Services.Get<CredentialStore>().AddUserNameToMessage(JargonManager.REMOTE_LOGOUT_MESSAGE), JargonManager.INACTIVITY_TIMEOUT_PRIMARYBTNTEXT, JargonManager.INACTIVITY_TIMEOUT_SECONDARYBTNTEXT, false, false);
							break;
						}
					case FullScreenAlertType.UnsavedDataWarning:
						{
							// Passing this constant makes IsUnsavedDataWarningShowing true, which
							// switches the secondary button to a forced logout.
							SingletonInstance.BuildAndShowReloginAlert(alertType, JargonManager.INACTIVITY_TIMEOUT_NAVIGATIONTITLE, UNSAVED_DATA_WARNING_TITLE, Services.Get<CredentialStore>().AddUserNameToMessage(JargonManager.INACTIVITY_TIMEOUT_DATALOSS), JargonManager.INACTIVITY_TIMEOUT_LOGINAGAINTOSAVEDATA, JargonManager.INACTIVITY_TIMEOUT_LEAVEPREVIOUSSESSION, false, false);
							break;
						}
				}
			}
			catch (Exception e)
            {
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e, null);
			}
        }

		private void BuildAndShowReloginAlert(FullScreenAlertType alertType, string navigationTitle, string title, string message, string primaryButtonText, string secondaryButtonText = null, bool useLocalAuthentication = false, bool showLogo = false)
        {
			// If an InactivityManager is registered, its warning is hidden and its timer stopped
			// before the relogin alert appears.
			if (Services.TryGet(out InactivityManager inactivityManager))
			{
				inactivityManager.HideWarningAlert();
				inactivityManager.StopInactivityTimer();
			}

			this.useLocalAuthentication = useLocalAuthentication;

			// These empty actions are never run, because both click handlers branch on
			// IsReloginAlert before reaching the stored delegates.
			Show(alertType, navigationTitle, title, message, primaryButtonText, async () =>
			{
			}, secondaryButtonText, async () =>
			{
			}, true, false, true, showLogo);
		}

		public static void ShowDeviceRegistrationAlert()
		{
			try
			{
                // A different alert that is already visible is left in place. A visible
                // registration alert is updated in place instead.
                if (SingletonInstance.IsShowing && SingletonInstance.alertType != FullScreenAlertType.DeviceRegistration)
                {
                    return;
                }

				SingletonInstance.Show(FullScreenAlertType.DeviceRegistration, JargonManager.INACTIVITY_TIMEOUT_NAVIGATIONTITLE, JargonManager.DEVICE_REGISTRATION_LIMIT_TITLE, string.Format(JargonManager.DEVICE_REGISTRATION_LIMIT_MESSAGE, Services.Get<DeviceRegistrationManager>().DeviceRegistrationResult.MaxRegisteredDevices), "", () =>
				{ return Task.CompletedTask; }, JargonManager.INACTIVITY_TIMEOUT_SECONDARYBTNTEXT, async () =>
				{
					await SingletonInstance.TryLogoutWithDataPreservation();
				}, false, true, true);
			}
			catch (Exception e)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e, null);
			}
		}

		public static void ShowUserDeactivatedAlert()
		{
			try
			{
				if (Services.TryGet(out InactivityManager inactivityManager))
				{
					inactivityManager.HideWarningAlert();
					inactivityManager.StopInactivityTimer();
				}

				// Unlike the registration alert, this one replaces whatever alert is currently
				// showing.
				SingletonInstance.Show(FullScreenAlertType.UserDeactivated, JargonManager.INACTIVITY_TIMEOUT_NAVIGATIONTITLE, JargonManager.USER_DEACTIVATED_TITLE, Services.Get<CredentialStore>().AddUserNameToMessage(JargonManager.USER_DEACTIVATED_MESSAGE), "", () =>
				{ return Task.CompletedTask; }, JargonManager.INACTIVITY_TIMEOUT_SECONDARYBTNTEXT, async () =>
				{
					await SingletonInstance.TryLogoutWithDataPreservation();
				}, false, false, true);
			}
			catch (Exception e)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e, null);
			}
		}

		public static void HideDeviceRegistrationAlert()
		{
			try
			{
				// Returns before touching SingletonInstance when no FullScreenAlert is registered.
				// The other static helpers here do not make this check.
				if (!IsSingletonRegistered(typeof(FullScreenAlert)))
				{
					return;
				}

				// Hides only when the current alert is of the registration type, leaving other
				// alerts showing.
				if (SingletonInstance.alertType == FullScreenAlertType.DeviceRegistration)
				{
					SingletonInstance.Hide();
				}
			}
			catch (Exception e)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e, null);
			}
		}

        public static void ShowUpdateRequiredAlert(string minOsVersion = null)
        {
			try
			{
				if (SingletonInstance.IsShowing && SingletonInstance.alertType != FullScreenAlertType.UpdateRequired)
					return;

				var saving = false;

				// A null or blank minOsVersion gives the generic message; otherwise the OS-version
				// message is formatted with it. hideOnButtonClick is false, so the alert stays up
				// during logout.
				SingletonInstance.Show(FullScreenAlertType.UpdateRequired, JargonManager.APP_UPDATE_REQUIRED_NAVIGATIONTITLE,
					JargonManager.APP_UPDATE_REQUIRED_TITLE, string.IsNullOrWhiteSpace(minOsVersion) ? JargonManager.APP_UPDATE_REQUIRED_MESSAGE : string.Format(JargonManager.APP_UPDATE_REQUIRED_OLD_OS, minOsVersion),
					string.Empty,
					() => { return Task.CompletedTask; }, JargonManager.BUTTON_LOGOUT, async () =>
				{
					// The captured flag ignores extra taps while a logout is in flight.
					if (!saving)
					{
						saving = true;
						// SecondaryButtonText does not push itself the way Message does, so the
						// update is called explicitly.
						SingletonInstance.SecondaryButtonText = JargonManager.BUTTON_SAVING_DATA;
						SingletonInstance.UpdateValuesOnDevice();

						// On success a forced logout follows and the button keeps its saving text.
						// On failure the text and flag are restored so the user can retry.
						if (await Services.Get<LoginManager>().AttemptLogout())
						{
							await Services.Get<LoginManager>().ForceLogout();
						}
						else
						{
							SingletonInstance.SecondaryButtonText = JargonManager.BUTTON_LOGOUT;
							SingletonInstance.UpdateValuesOnDevice();
							saving = false;
						}
					}
				}, false, false, false, true);
			}
			catch (Exception e)
			{
				Alert.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e, null);
			}
		}

		#region Loading

		public void ShowWaitingIndicator()
		{
			// Does nothing when no DeviceManager is registered.
			if (Services.IsSet<DeviceManager>())
				Services.Get<DeviceManager>().ShowWaitingIndicator();
		}

		public void HideWaitingIndicator()
		{
			if (Services.IsSet<DeviceManager>())
				Services.Get<DeviceManager>().HideWaitingIndicator();
		}

		#endregion

		#region Authentication

		public virtual async Task<bool> LogoutWithForce()
		{
            // Returns false without any call when LoginManager is not registered, because &&
            // short-circuits.
            return Services.IsSet<LoginManager>() && await Services.Get<LoginManager>().TryLogout(true);
        }

        public virtual async Task<bool> TryLogoutWithDataPreservation()
        {
			return Services.IsSet<LoginManager>() && await Services.Get<LoginManager>().TryLogoutWithDataPreservation();
        }

		#endregion
	}

	/// <summary>
	/// Mutable public-field snapshot of an alert, filled by the parameters property.
	/// </summary>
	public class FullScreenAlertParameters
    {
		public FullScreenAlertType alertType;
		public string navigationTitle;
		public string title;
		public string message;
		public bool isShowingLoginLayout;
		public string primaryButtonText;
		public Func<Task> primaryButtonAction;
		public string secondaryButtonText;
		public Func<Task> secondaryButtonAction;
		public bool hideOnButtonClick;
		public bool showLogo;

		/// <summary>
		/// isShowingLoginLayout comes after the secondary action in the parameter order, unlike the
		/// field order, so positional callers must match this order.
		/// </summary>
		public FullScreenAlertParameters(FullScreenAlertType alertType, string navigationTitle, string title, string message, string primaryButtonText, Func<Task> primaryButtonAction, string secondaryButtonText, Func<Task> secondaryButtonAction, bool isShowingLoginLayout, bool hideOnButtonClick, bool showLogo)
        {
			this.navigationTitle = navigationTitle;
			this.title = title;
			this.message = message;
			this.alertType = alertType;
			this.isShowingLoginLayout = isShowingLoginLayout;
			this.primaryButtonText = primaryButtonText;
			this.primaryButtonAction = primaryButtonAction;
			this.secondaryButtonText = secondaryButtonText;
			this.secondaryButtonAction = secondaryButtonAction;
			this.hideOnButtonClick = hideOnButtonClick;
			this.showLogo = showLogo;
        }
    }
}
