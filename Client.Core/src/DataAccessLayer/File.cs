/*
 * Local SQLite record for a stored file linked to an attachment, a form and a template. ToDef
 * builds the service file contract from it. When no content type is stored, it derives one from
 * the file extension, and it can read the file bytes from the local Files directory through the
 * supplied FileManager.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.StaticFiles;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class File : TableItemWithId< File> 
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string AttachmentId { get; set; }

        [Indexed]
        public string FormId { get; set; }

        public string TemplateId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public bool? Deleted { get; set; } = false;

        public string OriginalFileId { get; set; }
        public int FileType { get; set; }

        public string Location { get; set; }
        public string RevisionId { get; set; }
        public string FieldName { get; set; }
        public string FileStorageUrl { get; set; }

        public string Metadata { get; set; }

        public string ContentType { get; set; }

        public bool IsFileAttachment { get; set; }

        /// <summary>
        /// Copies Id along with the attachment, size, location, form and template fields. Deleted,
        /// the type fields, revision, URL, metadata and ContentType keep their current values.
        /// </summary>
        public void CopyToSelf(File source)
        {
            Id = source.Id;
            AttachmentId = source.AttachmentId;
            Width = source.Width;
            Height = source.Height;
            Location = source.Location;
            FormId = source.FormId;
            TemplateId = source.TemplateId;
        }

        /// <summary>
        /// With includeData false, the byte read is skipped and the contract carries metadata only.
        /// </summary>
        public async Task<DrabeRia.Common.Contracts.Shared.Types.FileDef> ToDef(FileManager fm, bool includeData = true)
        {
            // Guid.Parse throws if Id is not a valid Guid, before any other work is done.
            var fileDef = new DrabeRia.Common.Contracts.Shared.Types.FileDef
            {
                Id = Guid.Parse(this.Id),
                Height = this.Height,
                Width = this.Width,
                FileStorageUrl = this.FileStorageUrl,
                ContentType = this.ContentType
            };

            // A stored ContentType is copied into the contract; a type is only derived from
            // the file extension when none is stored.
            if (ContentType == null && Location != null)
            {
                // The extension lookup maps, for example, a Location ending ".png" to "image/png";
                // an extension it does not know falls back to octet-stream.
                var provider = new FileExtensionContentTypeProvider();
                if (!provider.TryGetContentType(Location, out var contentType))
                {
                    contentType = "application/octet-stream";
                }

                fileDef.ContentType = contentType;
            }
            // Only set the attachment id when it holds a valid Guid
            if (Guid.TryParse(this.AttachmentId, out var attachmentIdGuid))
            {
                // An empty or malformed AttachmentId leaves the contract's AttachmentId at its
                // default value.
                fileDef.AttachmentId = attachmentIdGuid;
            }

            if (includeData)
            {
                // The bytes are read from Location inside the Files directory, so Location must
                // name a file that FileManager can find there.
                fileDef.Data = await fm.GetFileBytes(Location, GfDirectory.Files);
            }

            return fileDef;
            
        }
    }
}
