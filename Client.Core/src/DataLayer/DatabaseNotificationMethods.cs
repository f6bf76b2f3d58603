/*
 * Wraps the SQLite connection passed to the constructor and offers list, insert, single-delete and
 * delete-all operations on the Notification table.
 */
using Client.Core.DataAccessLayer;
using SQLite;

namespace Client.Core.DataLayer
{
    public class DatabaseNotificationMethods
    {
        private SQLiteConnection database;

        public DatabaseNotificationMethods(SQLiteConnection database)
        {
            this.database = database;
        }

        public System.Collections.Generic.IEnumerable<Notification> GetNotifications()
        {
            // ToList reads every notification row into memory at call time.
            return database.Table<Notification>().ToList();
        }

        public int InsertNotification(Notification notification)
        {
            // Returns the row count that Insert reports.
            return database.Insert(notification);
        }

        public void DeleteNotification(Notification notification)
        {
            // Deletes by primary key alone; the other fields of the argument are not used.
            database.Delete<Notification>(notification.Id);
        }

        public void DeleteAllNotifications()
        {
            database.DeleteAll<Notification>();
        }
    }
}
