using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    /// <summary>
    /// Local copy of a template; VersionId is null when no version is recorded.
    /// </summary>
    [Table("Template")]
    public class TemplateDbo
    {
        public Guid Id { get; set; }

        public Guid? VersionId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Template body; ValueIsDto says which of two formats it is in.
        /// </summary>
        public string Value { get; set; }

        public Guid? FolderId { get; set; }

        //used to store the Id of a file for file management templates
        public Guid? FileId { get; set; }

        public string LastUpdatedDate { get; set; }

        /// <summary>
        /// Stored as DateTime, unlike the string dates elsewhere in this table.
        /// </summary>
        public DateTime LastUsedDate { get; set; }

        public bool AllFilesExist { get; set; }

        public bool FullSyncPending { get; set; }

        public bool ValueIsDto { get; set; }

        //This only exists for file management templates
        public string Folder { get; set; }

        // This is deprecated - use ThumbPath instead;
        public byte[] Thumb { get; set; }

        // This is location of the thumbnail on disk
        // In some cases the returned path does not actually exsit - this just tells us where it should be there when it has downloaded
        // Nullable in db for migration purposes
        public string ThumbPath { get; set; }

        /// <summary>
        /// Unlike other tables, deletion here is a plain bool with no null state.
        /// </summary>
        public bool Deleted { get; set; }
        public bool HideTemplate { get; set; }

        public bool UpdateRequired { get; set; }

        /// <summary>
        /// How much of the template has been synced.
        /// </summary>
        public int SyncLevel { get; set; }
    }
}
