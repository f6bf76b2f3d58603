/*
 * SQLite key/value record mapping a permission key to a boolean.
 */
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class Permission
    {
        [PrimaryKey]
        public string Key { get; set; }

        public bool Value { get; set; }
    }
}
