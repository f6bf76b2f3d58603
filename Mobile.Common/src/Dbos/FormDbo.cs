/*
 * Maps a filled-in form to the Form table: it links to a template and one template version, keeps
 * the form content in Value, and tracks completion, deletion, ownership, transfer and sync state.
 */
using System;
using DrabeRia.Common.Contracts.Shared.Types;
using SQLite;

namespace Mobile.Common.Dbos
{
    [Table("Form")]
    public class FormDbo
    {
        public Guid Id { get; set; }

        public Guid TemplateId { get; set; }

        public Guid TemplateVersionId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Timestamps on this class are held as strings, not DateTime values.
        /// </summary>
        public string CompletedDate { get; set; }

        public string LastUpdatedDate { get; set; }

        public string DeletedDate { get; set; }

        public bool DownloadRequired { get; set; }

        public bool AllFilesExist { get; set; }

        public bool FullSyncPending { get; set; }

        public string RevisionId { get; set; }

        public string Tags { get; set; }

        // Writebacks
        public bool? Deleted { get; set; }

        public Guid? EmployeeId { get; set; }

        public Guid? GroupId { get; set; }

        public bool? ManualNameOverride { get; set; }

        public bool UpdateRequired { get; set; }

        /// <summary>
        /// Operations comes from the shared contracts types; nullable, so a form can carry no
        /// operation at all.
        /// </summary>
        public Operations? Operation { get; set; }

        public string CreatedDate { get; set; }

        public Guid CreatedBy { get; set; }

        public Guid LastUpdatedBy { get; set; }

        public Guid? CompletedBy { get; set; }

        public Guid? TransferSourceId { get; set; }

        public string TransferDate { get; set; }

        public string TransferHistory { get; set; }

        public string ExtraProperties { get; set; }
    }
}
