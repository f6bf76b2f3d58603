/*
 * Contract for any object that exposes one settable string Value.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public interface IValue
    {
        string Value { get; set; }
    }
}
