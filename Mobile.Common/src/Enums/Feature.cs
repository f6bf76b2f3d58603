/*
 * Lists toggleable app features, each tagged with a DescriptionAttribute text; with no explicit
 * values, members number 0 (LockedMode) through 7 (MergeFormsIntoPdf) in declaration order.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    /// <summary>
    /// Descriptions are mostly localization keys; some are plain text.
    /// </summary>
    public enum Feature
    {
        [Description("COM_labSetting")]
        LockedMode,

        [Description("COM_labRequirePassword")]
        RequirePasswordOnLaunch,

        /// <summary>
        /// Templates is labeled with the Forms key, so its shown text comes from that key, not from
        /// the member name.
        /// </summary>
        [Description("COM_labForms")]
        Templates,

        [Description("Files")]
        FileManagement,

        [Description("Retain Image As Attachment")]
        RetainImageAsAttachment,

        [Description("Attach Files To Forms")]
        AttachFilesToForms,

        [Description("FRM_labNewDataSourceDbs")]
        NewDataSourceDbs,

        [Description("Merge Forms Into PDF")]
        MergeFormsIntoPdf
    }
}
