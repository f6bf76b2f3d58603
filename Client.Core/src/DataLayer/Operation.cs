/*
 * Lists four operation kinds, implicitly numbered zero to three, None first.
 */
namespace Client.Core.DataLayer
{
    public enum Operation
    {
        None,
        Add,
        Update,
        Delete
    }
}
