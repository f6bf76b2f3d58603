/*
 * Wraps a function call's argument nodes and evaluates them on demand through the supplied
 * delegate, so a function pulls only the arguments it reads. Nothing is cached: each access runs
 * the delegate again. A null node array acts as an empty argument list everywhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class FunctionArguments : IFunctionArguments
    {
        /// <summary>
        /// Argument nodes in call order; may be null, which every member treats as zero arguments.
        /// </summary>
        private readonly TokenNode[] _arguments;
        private readonly Func<TokenNode, Task<ICalculationValue>> _execute;

        public FunctionArguments(TokenNode[] arguments, Func<TokenNode, Task<ICalculationValue>> execute)
        {
            _arguments = arguments;
            _execute = execute;
        }

        public int ArgumentCount
        {
            get
            {
                if (_arguments != null) return _arguments.Length;
                return 0;
            }
        }

        /// <summary>
        /// Evaluates the nodes one after another and adds whatever ArgumentBuilder.Arg yields for
        /// each result, so one node can contribute several values and the array can be longer than
        /// ArgumentCount.
        /// </summary>
        public async Task<ICalculationValue[]> GetAllArguments()
        {
            var args = new List<ICalculationValue>();
            if (_arguments != null)
                foreach (var tn in _arguments)
                {
                    args.AddRange(ArgumentBuilder.Arg(await _execute(tn)));
                }
            return args.ToArray();
        }

        /// <summary>
        /// Get a particular argument from the function
        /// </summary>
        /// <param name="index">the index of the argument (0-based)</param>
        /// <param name="flattenRangeList">Whether or not to flatten the list of values/CalculationValues out to individual arguments</param>
        /// <returns>The argument you need</returns>
        public async Task<ICalculationValue> GetArgument(int index, bool flattenRangeList = false)
        {
            if (_arguments == null) return null;
            if (flattenRangeList)
            {
                // argIndex counts flattened positions while argCtr walks nodes: for nodes [A, R,
                // B] with R holding three values, index 3 returns R's third value, since A takes
                // position 0 and R takes 1 to 3.
                int argIndex = 0;
                for (int argCtr = 0; argCtr < _arguments.Length && argIndex <= index; argCtr++)
                {
                    var arg = _arguments[argCtr];
                    // A range-marked node that doesn't evaluate to a RangeList falls through and
                    // is evaluated again below as a single argument.
                    if (arg.Token?.Subtype == "range" && await _execute(arg) is RangeList list)
                    {
                        // An empty range still occupies one position, answered with null.
                        if (list.Count == 0)
                        {
                            if (argIndex == index)
                            {
                                return null;
                            }
                            argIndex++;
                            continue;
                        }
                        for (var valueCtr = 0; valueCtr < list.Count; valueCtr++)
                        {
                            if (argIndex == index)
                            {
                                return list[valueCtr];
                            }
                            argIndex++;
                        }
                        continue;
                    }
                    if (argIndex == index)
                    {
                        return ArgumentBuilder.GetSingleArg(await _execute(arg));
                    }
                    argIndex++;
                }
            }
            // Reached when not flattening, or when the flattened positions run out before index;
            // index is then read as a raw node index.
            if (index < _arguments.Length)
            {
                var arg = _arguments[index];
                return ArgumentBuilder.GetSingleArg(await _execute(arg));
            }
            return null;
        }

        public TokenNode GetNodeForArgument(int index)
        {
            // An index at or past the node count gives null rather than throwing.
            if (index >= ArgumentCount)
                return null;
            return _arguments[index];
        }
    }
}
