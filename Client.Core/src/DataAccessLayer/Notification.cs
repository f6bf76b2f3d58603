/*
 * SQLite record of a received notification: auto-incremented Id, payload and message text, a new
 * flag, the time received and an action type.
 */
using System;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class Notification
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Data { get; set; }
        public string Message { get; set; }
        public bool IsNew { get; set; }
        public DateTime TimeReceived { get; set; }
        public NotificationActionType ActionType { get; set; }
    }
}
