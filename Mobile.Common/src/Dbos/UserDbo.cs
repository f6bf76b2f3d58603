using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    /// <summary>
    /// User record; name fields are used for display.
    /// </summary>
    [Table("User")]
    public class UserDbo
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }

        //Date has been implemented as a string in the DB because .Net will write the incorrect time zone to the database
        public string LastUpdatedDate { get; set; }

        /// <summary>
        /// Deleted is a plain bool here, not nullable as in forms.
        /// </summary>
        public bool FullSyncPending { get; set; }
        public bool Deleted { get; set; }

        public string RevisionId { get; set; }
    }
}
