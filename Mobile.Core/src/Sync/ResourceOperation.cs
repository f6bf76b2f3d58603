/*
 * Holds the lower-case string names of the change operations: add, modify and delete.
 */
namespace Mobile.Core.Sync;

public static class ResourceOperation
{
    public const string Add = "add";
    public const string Modify = "modify";
    public const string Delete = "delete";
}
