/*
 * Keeps the in-memory list of notifications, backed by the database. Initialize loads the stored
 * rows and then adds two default notifications once per database. Push payloads and direct
 * additions are written to the database and then wrapped in view models. Each view model carries a
 * removal callback that deletes both the list entry and its database row. Some carry a tap action
 * that opens the related form.
 */
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;

namespace Client.Core.BusinessLayer
{
    public abstract class NotificationManager : BindableBase, IDisposable
    {
        /// <summary>
        /// Orders later TimeRecieved first, so the newest notifications sort ahead. Equal times
        /// compare as 0.
        /// </summary>
        public class NotificationSorter : IComparer<NotificationViewModel>
        {
            public int Compare(NotificationViewModel x, NotificationViewModel y)
            {
                if (x.TimeRecieved < y.TimeRecieved) return 1;
                if (x.TimeRecieved > y.TimeRecieved) return -1;
                return 0;
            }
        }

        private const string DEFAULT_NOTIFICATIONS_ADDED_KEY = "HadAddedDefaultNotifications";
        ObservableRangeCollection<NotificationViewModel> notificationViewModels;

        public NotificationManager()
        {
            notificationViewModels = new ObservableRangeCollection<NotificationViewModel>(new NotificationSorter());
        }

        public void Initialize()
        {
            // NOTE: All Notification data is saved to the Database but on initialization they're read and stored in memory
            notificationViewModels.AddRange(Services.Get<Database>().Notifications.GetNotifications().Select(x => new NotificationViewModel(x.TimeReceived, x.Message, true, async (NotificationViewModel vm) => await RemoveNotification(vm, x), () =>
            {
                if (!string.IsNullOrEmpty(x.Data))
                {
                    Services.Get<NavigationManager>().NavigateToForm(x.Data);
                }
            })));
            AddDefaultNotifications();
        }

        /// <summary>
        /// Reads false when no database is registered or when the stored text is not "True" or
        /// "False". Writes are dropped when no database is registered.
        /// </summary>
        private bool hasAddedDefaultNotifications
        {
            get
            {
                var hadAddedDefaultNotifications = false;
                string? setting = null;
                if (Services.IsSet<Database>())
                {
                    setting = Services.Get<Database>().GetSettingByKey(DEFAULT_NOTIFICATIONS_ADDED_KEY);
                }
                if (!bool.TryParse(setting, out hadAddedDefaultNotifications))
                {
                    return false;
                }
                return hadAddedDefaultNotifications;
            }
            set
            {
                if (Services.IsSet<Database>())
                {
                    Services.Get<Database>().SetSetting(DEFAULT_NOTIFICATIONS_ADDED_KEY, value.ToString());
                }
            }
        }


        public ObservableRangeCollection<NotificationViewModel> Notifications => notificationViewModels;

        /// <summary>
        /// Deserialization and the database insert run off the calling thread. A payload with an
        /// empty FormInstanceId is logged and returns null, so nothing is stored or shown. A
        /// non-null message argument replaces the payload's message.
        /// </summary>
        public async Task PushNotificationReceived(string notificationJson, string? message = null)
        {
            var notificationViewModel = await Task.Run(() =>
            {
                var notificationPayload = JsonConvert.DeserializeObject<PushNotificationPayload>(notificationJson);

                if (Guid.Empty.Equals(notificationPayload.FormInstanceId))
                {
                    Logger.Log(LogLevel.Warning, "Received an empty form instance id " + notificationJson);
                    return null; //cannot process notification without a formInstanceId
                }
                
                Logger.Log(LogLevel.Info, @"PushNotificationReceived message = " + notificationPayload.Message);
                
                var notification = new Notification()
                {
                    ActionType = NotificationActionType.OpenExistForm,
                    Data = notificationPayload.FormInstanceId.ToString(),
                    Message = message ?? notificationPayload.Message,
                    TimeReceived = DateTime.UtcNow,
                    IsNew = true
                };

                var formInstanceId = notificationPayload.FormInstanceId.ToString();
                
                Services.Get<Database>().Notifications.InsertNotification(notification);

                return new NotificationViewModel(notification.TimeReceived ,notification.Message, true, (NotificationViewModel vm) => RemoveNotification(vm, notification), () =>
                {
                    Services.Get<NavigationManager>().NavigateToForm(formInstanceId);
                });
            });
            // The view model is added only after the background work completes, on the
            // continuation of the await.
            if (notificationViewModel != null)
            {
                notificationViewModels.Add(notificationViewModel);
            }
        }

        public void AddDefaultNotifications()
        {
            if (hasAddedDefaultNotifications) return;
            // The flag is set before the two inserts, so a later call skips them even if an insert
            // fails.
            hasAddedDefaultNotifications = true;

            var notificationOne = new Notification()
            {
                ActionType = NotificationActionType.None,
                Message = JargonManager.NOTIFICATION_DEFAULT1,
                TimeReceived = DateTime.UtcNow.AddSeconds(-1),
                IsNew = true
            };
            AddNotification(notificationOne);

            var notificationTwo = new Notification()
            {
                ActionType = NotificationActionType.None,
                Message = JargonManager.NOTIFICATION_DEFAULT2,
                TimeReceived = DateTime.UtcNow,
                IsNew = true
            };
            AddNotification(notificationTwo);
        }

        public void AddNotification(Notification notification)
        {
            Services.Get<Database>().Notifications.InsertNotification(notification);
            // The tap action is empty, so a notification added here opens nothing.
            var notificationViewModel = new NotificationViewModel(notification.TimeReceived, notification.Message, true, (NotificationViewModel vm) => RemoveNotification(vm, notification), () => { });
            notificationViewModels.Add(notificationViewModel);
        }

        /// <summary>
        /// The list is emptied at once, while the database deletion is started in the background
        /// without being awaited.
        /// </summary>
        public void ClearAllNotifications()
        {
            notificationViewModels.Clear();
            Task.Run(() => Services.Get<Database>().Notifications.DeleteAllNotifications());
        }
        
        /// <summary>
        /// Removes the in-memory entry first, so the list updates before the database row is
        /// deleted in the background.
        /// </summary>
        private async Task RemoveNotification(NotificationViewModel viewModel, Notification notification)
        {
            notificationViewModels.Remove(viewModel);
            await Task.Run(() => Services.Get<Database>().Notifications.DeleteNotification(notification));
        }

        public abstract void ShowToast(string title, string text);

        public void Dispose()
        {
            Services.TryGet(out ServiceManager _);
        }
    }
}
