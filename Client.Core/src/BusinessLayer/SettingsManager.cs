using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ViewModels;

namespace Client.Core.BusinessLayer
{
    /// <summary>
    /// Hands out the user's profile and device settings as a view model and saves each change made
    /// to it: device settings go to the local settings, profile changes to the user's record, which
    /// the next save sync sends to the server.
    /// </summary>
    public class SettingsManager
    {
        public Database Database => Services.Get<Database>();

        public async Task<SettingsViewModel> GetSettings()
        {
            // The handler is attached only after the view model is built, so the values loaded
            // into it trigger no saves.
            var settings = await Task.Run(() => new SettingsViewModel(Services.Get<CredentialStore>().CurrentUser, Database.GetSettings()));
            settings.PropertyChanged += settings_PropertyChanged;
            return settings;
        }

        /// <summary>
        /// Each change is saved as it happens. Failures are logged, not thrown, so the view model
        /// can then hold a value the store does not.
        /// </summary>
        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var settings = (SettingsViewModel)sender;
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(SettingsViewModel.AutoSyncOnlyOnWifi):
                        Database.SetSetting("AutoSyncOnlyOnWifi", settings.AutoSyncOnlyOnWifi.ToString());
                        break;
                    case nameof(SettingsViewModel.RequirePasswordOnLaunch):
                        // The stored key differs from the property name; readers of this setting
                        // must use "RequirePasswordOnLaunchSetting".
                        Database.SetSetting("RequirePasswordOnLaunchSetting", settings.RequirePasswordOnLaunch.ToString());
                        break;
                    case nameof(SettingsViewModel.UseNativeBarcodeScanner):
                        Database.SetSetting("UseNativeBarcodeScanner", settings.UseNativeBarcodeScanner.ToString());
                        break;
                    case nameof(SettingsViewModel.PinCode):
                        Database.SetSetting("PinCode", settings.PinCode);
                        break;
                    case nameof(SettingsViewModel.FirstName):
                    case nameof(SettingsViewModel.LastName):
                    case nameof(SettingsViewModel.PhoneNumber):
                        // A change to any one of these three saves all three from the view model.
                        SaveProfile(settings);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("error saving setting " + e.PropertyName, ex);
            }
        }

        private void SaveProfile(SettingsViewModel settings)
        {
            var credentialStore = Services.Get<CredentialStore>();
            // If no employee record matches the current user, the null dereference that follows is
            // caught and logged by the handler.
            var employee = Database.GetEmployeeById(credentialStore.CurrentUser.Id.ToString());
            employee.FirstName = settings.FirstName;
            employee.LastName = settings.LastName;
            employee.PhoneNumber = settings.PhoneNumber;
            // A RevisionId marks the record for the next save sync.
            employee.RevisionId = Guid.NewGuid().ToString();
            Database.InsertOrUpdateEmployee(employee);
            // CurrentUser is replaced only after the database write, so it always matches the
            // stored record.
            credentialStore.CurrentUser = employee.ToDef();
            Services.Get<SyncManager>().SaveForm();
        }
    }
}
