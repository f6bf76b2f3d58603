/*
 * Carries a file's Guid, pixel width and height, a storage URL and/or raw bytes, and optional
 * links to an attachment, form or template.
 */
using System;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
    public class FileDto : IHasId
    {
        public Guid Id { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }


        public string? FileStorageUrl { get; set; }

        public byte[]? Data { get; set; }

        public Guid? AttachmentId { get; set; }

        public Guid? FormId { get; set; }

        public Guid? TemplateId { get; set; }
    }
}
