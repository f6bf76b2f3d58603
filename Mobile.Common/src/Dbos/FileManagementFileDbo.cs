/*
 * Stores a file-management entry in the FileManagementFile table keyed by Id, with the
 * DatabaseOperation to apply, its local path and its model as a serialized string.
 */
using System;
using SQLite;
using Mobile.Common.Enums;

namespace Mobile.Common.Dbos
{
    [Table("FileManagementFile")]
    public class FileManagementFileDbo
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        // Comes down as an int from CB
        public int FileType { get; set; }

        public DatabaseOperation Operation { get; set; }

        public string LocalPath { get; set; }

        public string SerializedModel { get; set; }


    }
}
