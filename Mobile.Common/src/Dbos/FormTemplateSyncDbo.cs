/*
 * One row per form, since FormId is the primary key, with its template version and an optional
 * sync level.
 */
using System;
using SQLite;

namespace Mobile.Common.Dbos
{
    public class FormTemplateSyncDbo
    {
        [PrimaryKey]
        public Guid FormId { get; set; }
        public Guid TemplateId { get; set; }
        public Guid TemplateVersionId { get; set; }
        public int? SyncLevel { get; set; }
    }
}
