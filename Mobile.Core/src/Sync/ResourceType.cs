/*
 * Holds the string names of the kinds of resource a change can refer to; each value is spelled
 * exactly like its constant's name.
 */
namespace Mobile.Core.Sync;

public static class ResourceType
{
    public const string AccountSettings = "AccountSettings";
    public const string AccountFeatures = "AccountFeatures";
    public const string Form = "Form";
    public const string Template = "Template";
    public const string Tag = "Tag";
    public const string Folder = "Folder";
    public const string User = "User";
    public const string UserSettings = "UserSettings";
    public const string Group = "Group";
    public const string ItemCollection = "ItemCollection";
    public const string DataSource = "DataSource";
    /// <summary>
    /// DataSourceRow is a kind of its own, so row changes can be told apart from DataSource
    /// changes.
    /// </summary>
    public const string DataSourceRow = "DataSourceRow";
}
