/*
 * Holds one notification's message and arrival time and shows how long ago it arrived. Removing or
 * selecting the notification calls delegates supplied by its creator.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using System;
using System.Threading.Tasks;

namespace Client.Core.ViewModels;

public class NotificationViewModel : BindableBase
{
    public NotificationViewModel(DateTime timeReceived, string message, bool isNew, Func<NotificationViewModel, Task> remove, Action action)
    {
        this.timeReceived = timeReceived;
        Message = message;
        this.isNew = isNew;
        this.remove = remove;
        this.action = action;
    }
    private DateTime timeReceived;

    private Action action;
    private Func<NotificationViewModel, Task> remove;

    public DateTime TimeRecieved => timeReceived;
    public string TimeSinceNotification
    {
        get
        {
            // The difference is taken from UtcNow, so timeReceived must be a UTC time.
            var timeDifference = DateTime.UtcNow - timeReceived;
            // Each unit is truncated before it is compared. Ninety seconds shows as one minute,
            // and 47 hours reaches the day checks with TotalDays 1.96, which becomes 1, so it
            // shows the single-day wording.
            return
            (int)timeDifference.TotalSeconds == 1 ? string.Format(JargonManager.NOTIFICATIONS_SECONDAGO, 1) :
            (int)timeDifference.TotalSeconds < 60 ? string.Format(JargonManager.NOTIFICATIONS_SECONDSAGO, (int)timeDifference.TotalSeconds) :
            (int)timeDifference.TotalMinutes == 1 ? string.Format(JargonManager.NOTIFICATIONS_MINUTEAGO, 1) :
            (int)timeDifference.TotalMinutes < 60 ? string.Format(JargonManager.NOTIFICATIONS_MINUTESAGO, (int)timeDifference.TotalMinutes) :
            (int)timeDifference.TotalHours == 1 ? string.Format(JargonManager.NOTIFICATIONS_HOURAGO, 1) :
            (int)timeDifference.TotalHours < 24 ? string.Format(JargonManager.NOTIFICATIONS_HOURSAGO, (int)timeDifference.TotalHours) :
            (int)timeDifference.TotalDays == 1 ? string.Format(JargonManager.NOTIFICATIONS_DAYAGO, 1) :
                string.Format(JargonManager.NOTIFICATIONS_DAYSAGO, (int)timeDifference.TotalDays);
        }
    }
    public string Message { get; private set; }
    public bool isNew { get; private set; }
    /// <summary>
    /// The creator's callback receives this instance and does the removal.
    /// </summary>
    public async Task Remove() => await remove(this);

    public void Select() => action();
}
