/*
 * Maps a group to the Group table; its Deleted flag is nullable, so it can be unset.
 */
using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    [Table("Group")]
    public class GroupDbo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string LastUpdatedDate { get; set; }
        public bool FullSyncPending { get; set; }
        public bool? Deleted { get; set; }
    }
}
