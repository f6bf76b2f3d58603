/*
 * Stores one permission as a string key and a boolean grant in the Permission table.
 */
using SQLite;

namespace Mobile.Common.Dbos
{
    [Table("Permission")]
    public class PermissionDbo
    {
        public string Key { get; set; }
        public bool Value { get; set; }
    }
}
