/*
 * Gives a function asynchronous access to its evaluated arguments by index, and the token node
 * behind each argument.
 */
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace DrabeRia.Calculator
{
    public interface IFunctionArguments
    {
        Task<ICalculationValue[]> GetAllArguments();
        Task<ICalculationValue> GetArgument(int index, bool flattenRangeList = false);
        TokenNode GetNodeForArgument(int index);
        int ArgumentCount { get; }
    }
}
