/*
 * Lists the two choices for when a database is not there: fail, or carry on.
 */
namespace Mobile.Core.Data
{
    public enum IfDbNotExists
    {
        Fail,
        DontFail
    }
}
