/*
 * Maps one numbered version of a template to the TemplateVersion table, linked back by TemplateId,
 * with its content in Value, an optional file id, a sync level, a ValueIsDto flag and download,
 * deletion and sync flags.
 */
using System;
using SQLite;

namespace Mobile.Common.Dbos
{
    [Table("TemplateVersion")]
    public class TemplateVersionDbo
    {
        public Guid Id { get; set; }

        public Guid TemplateId { get; set; }

        public int VersionNumber { get; set; }

        public string Name { get; set; }

        public Guid? FileId { get; set; }

        public string Value { get; set; }        

        public bool AllFilesExist { get; set; }

        public bool DownloadRequired { get; set; }

        public string LastUpdatedDate { get; set; }

        public int SyncLevel { get; set; }

        public bool FullSyncPending { get; set; }

        public bool ValueIsDto { get; set; }

        public bool Deleted { get; set; }
    }
}
