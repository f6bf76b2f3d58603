/*
 * A SQLite row for one version of a template, keyed by string Id, holding that version's content
 * in Value and its sync flags. ApplyToTemplate points a Template row at this version, and
 * CopyToSelf takes only TemplateId, VersionNumber and Value from another version.
 */
using System;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class TemplateVersion : TableItemWithId<TemplateVersion>
    {
        public TemplateVersion()
        {
        }

        [PrimaryKey]
        public string Id { get; set; }

        public string TemplateId { get; set; }

        public int VersionNumber { get; set; }

        public string Value { get; set; }

        public bool? Deleted { get; set; }

        public string Name { get; set; }

        public string FileId { get; set; }

        public bool AllFilesExist { get; set; }

        public bool DownloadRequired { get; set; }

        public DateTime? LastUpdatedDate { get; set; }

        public int SyncLevel { get; set; }

        public bool FullSyncPending { get; set; }

        public bool ValueIsDto { get; set; }

        public void CopyToSelf(TemplateVersion source)
        {
            TemplateId = source.TemplateId;
            VersionNumber = source.VersionNumber;
            Value = source.Value;
        }

        /// <summary>
        /// Only the template's VersionId and Value change; its Name, FileId, ValueIsDto and other
        /// columns keep their earlier values.
        /// </summary>
        public void ApplyToTemplate(Template template)
        {
            template.VersionId = Id;
            template.Value = Value;
        }
    }
}
