/*
 * Contract for the app-wide sync service: flags for which sync path and transport to use,
 * full-sync and relogin state, local data wipes, and async download and upload passes that take
 * cancellation tokens.
 */
using Mobile.Common.Dbos;
using Mobile.Common.Sync;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Common
{
    public interface ISyncService
    {
        bool UseNewSync();

        bool UseSignalR();

        // Start using new sync.  Should only be called once in the lifetime of the app
        void SetUseNewSync();

        /// <summary>
        /// Full sync keeps separate pending and completed flags, each set through its own call.
        /// </summary>
        void SetFullSyncPending(bool fullSyncPending);
        void SetFullSyncCompleted(bool isCompleted);
        bool IsFullSyncCompleted();
        bool RanEnoughToDisplayUi();
        void SetCurrentUser(UserDbo user);
        void SetReloggingIn(bool relogin);
        bool IsReloggingIn();
        void ClearDatabase();
        Task DeleteAllLocalFiles();

        void HandleNewFormsPendingFullSync();
        void DeletePending();

        Task DownloadRecentResources(CancellationToken cancellationToken = default);
        Task DownloadAllResources(CancellationToken cancellationToken = default);
        /// <summary>
        /// MinimalResource picks which resource group the minimal download covers.
        /// </summary>
        Task DownloadMinimalResources(Enums.MinimalResource source, bool runWhileLoggedIn, CancellationToken cancellationToken = default);
        Task<int> UploadAllResources(CancellationToken cancellationToken = default);
        Task UploadFiles(CancellationToken cancellationToken = default);

        bool IsAutoSyncOnWifiOnly();

        void SetOkToShowUi(bool ok);

        /// <summary>
        /// UpdateInfoDto carries availability, a required-by date and a notification cadence.
        /// </summary>
        void ShowUpdateAlert(UpdateInfoDto updateInfo);
    }



}
