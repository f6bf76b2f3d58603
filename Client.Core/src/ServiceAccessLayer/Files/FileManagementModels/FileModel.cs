using System;
using System.Collections.Generic;

namespace Client.Core.ServiceAccessLayer.Files.FileManagementModels
{
    /// <summary>
    /// A managed file (attachment, retained original, embedded image) as the gateway describes
    /// it, kept serialized in FileManagementFile rows. FormIds lists the forms it is attached to.
    /// </summary>
    public class FileModel
    {
        public Guid Id { get; set; }
        public FileType Type { get; set; }
        public string Name { get; set; }
        public List<Guid> FormIds { get; set; }
        public string Description { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public DateTime CreatedDate { get; set; }
    }
}
