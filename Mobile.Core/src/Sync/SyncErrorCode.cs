/*
 * Holds the snake-case error codes for sync: device not found and full sync required.
 */
namespace Mobile.Core.Sync;

public static class SyncErrorCode
{
    public const string DeviceNotFound = "device_not_found";
    public const string FullSyncRequired = "full_sync_required";
}
