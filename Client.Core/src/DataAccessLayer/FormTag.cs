/*
 * SQLite link record joining a form id to a tag id, with an auto-incremented key, a soft-delete
 * flag and revision text.
 */
using SQLite;

namespace Client.Core.DataAccessLayer
{     public class FormTag
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string FormId { get; set; }

        [Indexed]
        public string TagId { get; set; }

        public bool? Deleted { get; set; }

        public string RevisionId { get; set; }
    }
}
