/*
 * Builds the sync status shown to the user and publishes it through static state. Every update
 * writes title, details and state into the shared static Detail and then fires the static
 * SyncStatusUpdate action, so listeners read Detail after being notified. Titles come from
 * JargonManager per state; details are either a progress text or a formatted last-sync time.
 */
using Client.Core.BusinessLayer;
using Mobile.Common.Enums;
using System;

namespace Client.Core.ServiceAccessLayer.Sync
{
    /// <summary>
    /// Until an update fills it, the detail describes a successful sync with empty title and
    /// details.
    /// </summary>
    public class SyncStatusDetail
    {
        public string MsgTitle { get; set; } = "";
        public string MsgDetails { get; set; } = "";

        public DateTime LastSyncDate { get; set; }

        public SyncStatusStates Status { get; set; } = SyncStatusStates.SyncSuccess;
        
    }
    public class SyncStatus
    {
        private static string msg = "";
        /// <summary>
        /// Being static, one subscription receives updates from every SyncStatus instance; it is
        /// invoked with ?. so having no subscriber is allowed.
        /// </summary>
        public static Action SyncStatusUpdate;
        public static SyncStatusDetail Detail { get; private set; }

        /// <summary>
        /// Each new instance replaces the shared Detail with a fresh default, discarding any status
        /// set earlier.
        /// </summary>
        public SyncStatus()
        {
            Detail = new SyncStatusDetail();
        }

        /// <summary>
        /// Example: prefix "Uploading", num 3, total 10 gives "Uploading 3/10"; num 3 with total 0
        /// gives "Uploading 3..."; num 0 gives "Uploading..." whatever the total.
        /// </summary>
        public void SetSyncStatusText(string prefix, int num = 0, int total = 0)
        {
            msg = "";

            if (num > 0 && total > 0)
            {
                msg = $"{prefix} {num}/{total}";
            }
            else if (num > 0)
            {
                msg = $"{prefix} {num}...";
            }
            else
            {
                msg = prefix + "...";
            }

            UpdateSyncDetails(SyncStatusStates.SyncInProgress, msg);
        }

        /// <summary>
        /// A date equal to today, or to the day before today's UTC date, becomes a lowercase word;
        /// other dates use the short date pattern, and the time always uses the short time pattern,
        /// both filled into SETTINGS_LASTSYNCTIME.
        /// </summary>
        private string getLastSyncTimeDetails(DateTime lastSynced)
        {
            string dateString;

            if (lastSynced.Date == DateTime.Today)
            {
                dateString = JargonManager.TODAY.ToLower();
            }
            else if (lastSynced.Date == DateTime.UtcNow.Date.AddDays(-1))
            {
                dateString = JargonManager.YESTERDAY.ToLower();
            }
            else
            {
                dateString = lastSynced.ToString("d");
            }

            return string.Format(JargonManager.SETTINGS_LASTSYNCTIME, dateString, lastSynced.ToString("t"));
        }

        public void UpdateSyncStatusEnd(SyncStatusStates state, DateTime lastSynced)
        {
            UpdateSyncDetails(state, getLastSyncTimeDetails(lastSynced));
        }
        
        public void UpdateSyncStatusStart()
        {
            UpdateSyncDetails(SyncStatusStates.SyncInProgress, JargonManager.SYNC_SYNCHRONIZING);
        }

        /// <summary>
        /// Unlike UpdateSyncStatusEnd, the caller supplies the title here instead of getting the
        /// per-state title from UpdateSyncDetails.
        /// </summary>
        public void UpdateSyncStatus(SyncStatusStates state, string title, DateTime lastSynced) 
        {
            Detail.MsgTitle = title;
            Detail.MsgDetails = getLastSyncTimeDetails(lastSynced);
            Detail.Status = state;

            SyncStatusUpdate?.Invoke();
        }

        /// <summary>
        /// A state not listed in the switch leaves Detail unchanged but still fires
        /// SyncStatusUpdate.
        /// </summary>
        private void UpdateSyncDetails(SyncStatusStates state, string msgDetails)
        {
            switch (state)
            {
                case SyncStatusStates.SyncInProgress:
                    Detail.MsgTitle = JargonManager.SYNC_INPROGRESS;
                    Detail.MsgDetails = msgDetails;
                    Detail.Status = SyncStatusStates.SyncInProgress;
                    break;
                case SyncStatusStates.SyncFail:
                    Detail.MsgTitle = JargonManager.SYNC_FAILED;
                    Detail.MsgDetails = msgDetails;
                    Detail.Status = SyncStatusStates.SyncFail;
                    break;
                case SyncStatusStates.SyncOffline:
                    Detail.MsgTitle = JargonManager.SYNC_OFFLINE;
                    Detail.MsgDetails = msgDetails;
                    Detail.Status = SyncStatusStates.SyncOffline;
                    break;
                case SyncStatusStates.SyncSuccess:
                    Detail.MsgTitle = JargonManager.SETTINGS_ALLFILESSYNCED;
                    Detail.MsgDetails = msgDetails;
                    Detail.Status = SyncStatusStates.SyncSuccess;
                    break;
                case SyncStatusStates.SyncWiFiOnly:
                    Detail.MsgTitle = JargonManager.SYNC_WIFIONLY;
                    Detail.MsgDetails = msgDetails;
                    Detail.Status = SyncStatusStates.SyncWiFiOnly;
                    break;
            }

            SyncStatusUpdate?.Invoke();
        }
    }
}
