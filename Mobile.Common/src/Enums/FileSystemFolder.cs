/*
 * App storage folders, each with a Description string; Unknown is pinned to 0 and the rest follow
 * as 1 to 4.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    public enum FileSystemFolder
    {
        [Description("")]
        Unknown = 0,

        [Description("files")]
        Files,

        [Description("Database")]
        Database,

        [Description("Temp")]
        Temp,

        [Description("Logs")]
        Logs,
    }
}
