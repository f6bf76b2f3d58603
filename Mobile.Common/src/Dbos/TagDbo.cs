/*
 * Maps a tag to the Tag table with its name, revision id, update timestamp and sync flags; Deleted
 * is nullable.
 */
using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    [Table("Tag")]
    public class TagDbo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string LastUpdatedDate { get; set; }
        public bool FullSyncPending { get; set; }
        public string RevisionId { get; set; }
        public bool? Deleted { get; set; }
        public bool UpdateSinceSync { get; set; }
    }
}
