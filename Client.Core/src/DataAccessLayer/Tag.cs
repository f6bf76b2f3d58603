/*
 * Local SQLite record of a tag. CopyToSelf copies the name and marks the tag as changed since the
 * last sync.
 */
using SQLite;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.DataAccessLayer
{
    public class Tag : TableItemWithId<Tag>
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        [Indexed]
        public string RevisionId { get; set; }

        // Soft Delete flag
        public bool? Deleted { get; set; }

        // Set to true when changed offline and user hasn't synced yet
        [Indexed]
        public bool UpdateSinceSync { get; set; }

        public string LastUpdatedDate { get; set; }

        public bool FullSyncPending { get; set; }

        public void CopyToSelf(Tag source)
        {
            Name = source.Name;
            // The flag is set to true on every copy, whatever the source's flag holds, so any
            // copied tag is marked as changed locally.
            UpdateSinceSync = true;
        }

        public Tag() {}
    }
}
