/*
 * Notification action kinds with explicit values; None, zero, is the default.
 */
namespace Client.Core.DataAccessLayer;

public enum NotificationActionType
{
    None = 0,
    OpenExistForm = 1,
    OpenNewForm = 2
}
