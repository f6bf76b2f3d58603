/*
 * SQLite record holding a file's local path, an integer file type (indexed), an integer operation
 * code and a serialized model, keyed by Id.
 */
using Client.Core.Helpers;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class FileManagementFile
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public int FileType { get; set; }

        public string LocalPath { get; set; }

        public int Operation { get; set; }

        public string SerializedModel { get; set; }
    }
}
