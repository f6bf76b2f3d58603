using Mobile.Common.Enums;
using SQLite;
using System;

namespace Mobile.Common.Dbos
{
    /// <summary>
    /// Recently used form or template, keyed by the item id.
    /// </summary>
    [Table("RecentItem")]
    public class RecentItemDbo
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public RecentItemType ItemType { get; set; }
                
        //Date has been implemented as a string in the DB because .Net will write the incorrect time zone to the database
        public string AccessDate { get; set; }
    }
}
