/*
 * Lists five sync status values, implicitly numbered from zero in declared order.
 */
namespace Client.Core.ServiceAccessLayer.Sync
{
    public enum SyncStatusStates
    {

        SyncInProgress,
        SyncSuccess,
        SyncFail,
        SyncOffline,
        SyncWiFiOnly

    }


}
