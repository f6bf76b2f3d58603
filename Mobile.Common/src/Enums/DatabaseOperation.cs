/*
 * Operation codes with explicit values, so None is 0, the default for an unset field.
 */
namespace Mobile.Common.Enums
{
    public enum DatabaseOperation
    {
        None = 0,
        Add = 1,
        Update = 2,
        Delete = 3
    }
}
