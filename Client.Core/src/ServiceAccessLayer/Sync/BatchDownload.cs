using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared;
using System.Threading.Tasks;

namespace Client.Core.ServiceAccessLayer.Sync
{
    /// <summary>
    /// Downloads items in outer blocks of concurrentRequestSize times itemsPerBatch, firing one
    /// request per inner batch.
    /// </summary>
    public class BatchDownload : IDisposable
    {
        private bool logoutInitiated;
        /// <summary>
        /// Once set this is never cleared, so the instance stops launching batches for good.
        /// </summary>
        internal  void IgnoreAllFurtherProcessing()
        {
            logoutInitiated = true;
        }
        /// <summary>
        /// Returns only entities whose result status is Success; failed items are dropped, not
        /// retried.
        /// </summary>
        public async Task<IEnumerable<T>> BatchDownloadAsync<T>(IEnumerable<T> itemsToDownload, int concurrentRequestSize, int itemsPerBatch, Func<T[], Task<List<OperationResult<T>>>> func, string syncText = "")
        {
            var currentItemsDownloading = 0;
            var downLoadedItems = new List<T>();
            // For example 4 concurrent requests of 25 items gives blocks of 100, so 250 items take
            // three blocks.
            int outerBatchSize = concurrentRequestSize * itemsPerBatch;


            // iterate forms in outer blocks (allow other things to be done)
            for (int i = 0; i < itemsToDownload.Count(); i += outerBatchSize)
            {
                // do a large batch of forms at a time
                var allTasks = new List<Task<List<OperationResult<T>>>>();
                // Skip and Take re-enumerate the source on each pass, so it should be a
                // materialised collection.
                var forms = itemsToDownload.Skip(i).Take(outerBatchSize);

                // kickoff smaller requests for form data (still allow resource changes to be eval'd and downloaded
                for (int j = 0; j < forms.Count(); j += itemsPerBatch)
                {
                    // Checked before each request so no new calls start after logout; requests
                    // already in flight still run.
                    if (logoutInitiated)
                        break;
                    var formsBatch = forms.Skip(j).Take(itemsPerBatch);

                    // kickoff this batch
                    allTasks.Add(func(formsBatch.ToArray()));

                    // Counts items requested, not items received, so the status text shows
                    // progress before results arrive.
                    currentItemsDownloading += formsBatch.Count();
                }
                if (logoutInitiated)
                    break;

                // set text while request fires
                if (!string.IsNullOrEmpty(syncText))
                    Services.Get<SyncManager>().SetSyncStatusText(syncText, currentItemsDownloading, itemsToDownload.Count());

                // wait on all tasks, at most one minute
                await Task.WhenAny(Task.WhenAll(allTasks), Task.Delay(60000));

                // get all results back and enqueue them
                foreach (var task in allTasks)
                {
                    // Only requests that completed successfully within the wait are read; slow or
                    // failed requests are skipped so they do not stall or abort this loop.
                    if (task.Status != TaskStatus.RanToCompletion)
                        continue;
                    downLoadedItems.AddRange(task.Result.Where(z => z.Status == OperationResultStatus.Success).Select(z => z.Entity).ToList());
                }               
            }
            return downLoadedItems;
        }

        public void Dispose()
        {
        }
    }
}
