/*
 * Names the sources that can start a sync run; each DescriptionAttribute text equals its member
 * name, and values run from 0 (Unknown) to 10 (NetworkRestored) in declaration order.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    /// <summary>
    /// Source that started a sync run.
    /// </summary>
    public enum SyncTrigger
    {
        /// <summary>
        /// Unknown is 0, the default value, so an unassigned SyncTrigger reads as Unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown,

        [Description("Manual")]
        Manual,

        [Description("FullSync")]
        FullSync,

        [Description("IncrementalSync")]
        IncrementalSync,

        [Description("SignalR")]
        SignalR,

        [Description("SaveForm")]
        SaveForm,

        [Description("Timer")]
        Timer,

        [Description("Background")]
        Background,

        [Description("Periodically")]
        Periodically,

        [Description("ResumedFromBackground")]
        ResumedFromBackground,

        [Description("NetworkRestored")]
        NetworkRestored,
    }
}
