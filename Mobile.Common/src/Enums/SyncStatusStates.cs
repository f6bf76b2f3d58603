/*
 * Sync outcomes carried by SyncEndedEvent, plus an in-progress state; each Description matches its
 * member name.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    public enum SyncStatusStates
    {
        [Description("SyncInProgress")]
        SyncInProgress,

        [Description("SyncSuccess")]
        SyncSuccess,

        [Description("SyncFail")]
        SyncFail,

        [Description("SyncOffline")]
        SyncOffline,

        [Description("SyncWiFiOnly")]
        SyncWiFiOnly,
    }
}
