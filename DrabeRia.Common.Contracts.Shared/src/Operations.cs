/*
 * Change kinds with fixed numbers; None is 0, the default for an unset value.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public enum Operations
    {
        None = 0,

        Add = 1,

        Update = 2,

        Delete = 3
    }
}
