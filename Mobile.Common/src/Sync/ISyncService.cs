/*
 * Declares the sync contract: setters and queries for sync mode, full-sync state and UI
 * permission, local data and file clearing, and asynchronous resource download and upload.
 */
using System.Threading;
using System.Threading.Tasks;
using Mobile.Common.Enums;
using Mobile.Common.Dbos;

namespace Mobile.Common.Sync
{
    public interface ISyncService
    {
        void SetUseNewSync();
        bool UseNewSync();
        void SetFullSyncPending(bool fullSyncPending);
        void SetFullSyncCompleted(bool isCompleted);
        bool IsFullSyncCompleted();
        void SetCurrentUser(UserDbo user);
        void ClearDatabase();
        Task DeleteAllLocalFiles();
        void HandleNewFormsPendingFullSync();
        void DeletePending();
        /// <summary>
        /// Each optional token defaults to CancellationToken.None, so callers that omit it get an
        /// operation that cannot be cancelled through that token.
        /// </summary>
        Task DownloadRecentResources(CancellationToken cancellationToken = default);
        Task DownloadAllResources(CancellationToken cancellationToken = default);
        Task DownloadMinimalResources(MinimalResource source, bool triggeredByIncrementalSync, CancellationToken cancellationToken = default);
        /// <summary>
        /// The interface leaves the meaning of the returned count to implementations.
        /// </summary>
        Task<int> UploadAllResources(CancellationToken cancellationToken = default);
        Task UploadFileAttachments(CancellationToken cancellationToken = default);
        bool IsAutoSyncOnWifiOnly();
        void SetOkToShowUi(bool ok);
    }
}
