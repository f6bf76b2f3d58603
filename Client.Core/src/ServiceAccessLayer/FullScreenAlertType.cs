/*
 * Names seven kinds of full-screen alert, implicitly numbered from zero.
 */
namespace Client.Core.ServiceAccessLayer;

public enum FullScreenAlertType
{
    Inactivity,
    RemoteLogout,
    UnsavedDataWarning,
    PermissionNotification,
    DeviceRegistration,
    UserDeactivated,
    UpdateRequired
}
