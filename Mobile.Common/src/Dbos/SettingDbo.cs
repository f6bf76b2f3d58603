/*
 * Stores one setting as a string key and a string value in the Setting table.
 */
using SQLite;

namespace Mobile.Common.Dbos
{
    [Table("Setting")]
    public class SettingDbo
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
