/*
 * Maps a stored file to the File table, linking it by Guid to an attachment, a form, a template
 * and an original file, with its size, type code, content type, local location and storage URL.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    [Table("File")]
    public class FileDbo
    {
        public Guid Id { get; set; }
        public Guid AttachmentId { get; set; }

        public Guid FormId { get; set; }
        public Guid TemplateId { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }

        public Guid OriginalFileId { get; set; }

        public int FileType { get; set; }

        public string RevisionId { get; set; }

        public string ContentType { get; set; }

        public bool IsFileAttachment { get; set; }

        public string Location { get; set; }

        public bool? Deleted { get; set; }

        public string FieldName { get; set; }

        public string FileStorageUrl { get; set; }

        public string Metadata { get; set; }
    }
}
