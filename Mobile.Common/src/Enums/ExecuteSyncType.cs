/*
 * Kinds of sync run; values are implicit from 0 for None to 5 for Logs, so reordering the members
 * changes their numbers.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    public enum ExecuteSyncType
    {
        [Description("None")]
        None,

        [Description("Full")]
        Full,

        [Description("Incremental")]
        Incremental,

        [Description("Save")]
        Save,

        [Description("File")]
        File,

        [Description("Logs")]
        Logs
    }
}
