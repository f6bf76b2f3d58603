/*
 * Plain model of a managed file's name, extension, description, link, creator and creation time,
 * with metadata as a string-to-string dictionary.
 */
using System;
using System.Collections.Generic;

namespace Mobile.Common.Dbos
{
    public class FileManagementFileValue
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Extension { get; set; }

        public string FileName { get; set; }

        public string Description { get; set; }
        public string Link { get; set; }

        public IDictionary<string, string> Metadata { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }
    }
}
