/*
 * Holds the local-storage key string for the full-sync-completed flag.
 */
namespace Mobile.Core.Sync
{
    public static class LocalStorageKey
    {
        public const string FullSyncCompleted = "FullSyncCompleted";
    }
}
