/*
 * Maps a folder's name and sync state to the Folder table.
 */
using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    [Table("Folder")]
    public class FolderDbo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string LastUpdatedDate { get; set; }
        public bool FullSyncPending { get; set; }
    }
}
