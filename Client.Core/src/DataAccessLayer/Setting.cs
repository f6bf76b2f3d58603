/*
 * SQLite key/value record storing a text value under a string key.
 */
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class Setting
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
