/*
 * The explicit values 0 and 1 are what RecentItemDbo.ItemType holds in the database.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    public enum RecentItemType
    {
        [Description("Form")]
        Form = 0,

        [Description("Template")]
        Template = 1,
    }
}
