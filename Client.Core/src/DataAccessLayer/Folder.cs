/*
 * SQLite record for a named folder keyed by Id, with last-update text and a full-sync-pending
 * flag.
 */
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class Folder
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool FullSyncPending { get; set; }
    }
}
