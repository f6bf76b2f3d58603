using System.ComponentModel;

namespace Mobile.Common.Enums
{
    //DO NOT CHANGE THE NAMES IN THIS CLASS, JUST DESCRIPTIONS UNLESS YOU HAVE TO

    public enum Permissions
    {
        //Base Permissions.
        [Description("None")]
        None = 0,

        /// <summary>
        /// Values are fixed numbers, so changing one alters what stored data means.
        /// </summary>
        [Description("Read")]
        Read = 1,

        [Description("Read All")]
        ReadAll = 2,

        //-- End Base Permissions

        [Description("View Reports")]
        ViewReports = 11,

        /// <summary>
        /// Takes 12 implicitly, as it follows 11; it must keep that value.
        /// </summary>
        [Description("Can Login")]
        CanLoginToManagment,

        /// <summary>
        /// Assigned 13 explicitly, right after the implicit 12.
        /// </summary>
        [Description("View templates?")]
        ViewTemplates = 13,
        //Used for Form Editor Read Only and perhaps for other things in the future.

        [Description("Share Template Links")]
        PublicShare = 14,

        [Description("Copy Forms")]
        FormCopy = 15,

        [Description("Rename Forms")]
        FormRename = 16,

        [Description("Transfer Forms")]
        FormTransfer = 17,

        [Description("Delete Forms")]
        FormDelete = 18,

        [Description("Edit Forms")]
        FormEdit = 19,

        [Description("Complete Forms")]
        FormComplete = 20,

        [Description("Email Forms")]
        FormEmail = 21,

        [Description("Download Forms (PDF)")]
        FormDownloadPDF = 22,

        [Description("Tag Forms")]
        FormTags = 23,

        [Description("Create Tags")]
        TagCreate = 24,

        [Description("Manage Tags")]
        TagManage = 25,

        [Description("Manage Data Sources")]
        ManageDataSources = 26,
    }
}
