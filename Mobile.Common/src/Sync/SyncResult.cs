/*
 * Outcome of a sync run: success, plus separate flags for unhandled and network errors.
 */
namespace Mobile.Common.Sync
{
    public class SyncResult
    {
        public bool Success { get; set; }

        public bool UnhandledException { get; set; }

        public bool NetworkError { get; set; }
    }
}
